/*
 * Instant super power that replaces any existing drone with a new one launched from the
 * DronePosition child. Start sets a 15 s duration unless the power was picked up, and caches the
 * player and the drone prefab. ApplyPower tears down the previous drone, fires the GUI Blast
 * trigger and calls Throw, which spawns the drone and ends the power at once.
 */
using UnityEngine;

public class AutoDronePower : SuperPower
{
    private PlatformerCharacter2D player;

    public GameObject autoDronePrefab;

    private Transform droneTransform;

    public GameObject autoDroneGameObject;

    [HideInInspector]
    public int droneDamage;

    public float initialVelocity = 50f;

    protected override void Start()
    {
        base.Start();
        if (!isPickedUp)
        {
            duration = 15f;
        }

        player = base.GetComponent<PlatformerCharacter2D>();
        droneTransform = base.transform.FindChild("DronePosition").transform;
        autoDronePrefab = PrefabReference.GetInstance().GetPrefab("Drone");
        powerType = PowerType.Instant;
    }

    protected override void ApplyPower()
    {
        base.ApplyPower();
        if ((bool)autoDroneGameObject)
        {
            autoDroneGameObject.GetComponent<TargetEnemies>().DestroyAutoShooter();
        }

        guiFrameAnimator.ResetTrigger("Warning");
        guiFrameAnimator.SetTrigger("Blast");
        Throw();
    }

    private void Throw()
    {
        if ((bool)autoDronePrefab)
        {
            autoDroneGameObject = Object.Instantiate(autoDronePrefab, droneTransform.position, Quaternion.identity);
            // The drone drifts outward at 3 units per second along the line from the player's
            // position to the drone point.
            autoDroneGameObject.GetComponent<Rigidbody2D>().velocity = (droneTransform.position - base.transform.position).normalized * 3f;
        }

        EndPower();
    }
}
