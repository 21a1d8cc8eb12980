/*
 * Each frame while the player is in control, rotates an arm transform to point at the player's
 * crosshair, using mouse or pad aim and the current firearm's upward deflection.
 */
using UnityEngine;

public class ArmRotation : MonoBehaviour
{
    public bool facingRight = true;

    private bool isInvertGravity;

    private PlatformerCharacter2D character;

    private Crosshair crosshair;

    private PlayerWeaponController playerWeaponController;

    private void Awake()
    {
        character = GameObject.FindWithTag("Player").GetComponent<PlatformerCharacter2D>();
        playerWeaponController = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>();
    }

    private void Start()
    {
    }

    private void Update()
    {
        // The crosshair is fetched every frame, so a replaced crosshair is picked up.
        crosshair = GameData.FindInstance().sessionData.player.crosshair;
        if (character.isInControl && ((bool)character && character.enabled))
        {
            Vector3 pos = crosshair.transform.position;
            pos.z = 0f;
            Vector3 vector = default(Vector3);
            if (!crosshair.UsesPad)
            {
                // Mouse aim blends from the arm pivot to the fire point as the crosshair moves
                // from 6 to 8 units away from the character: t = (distance − 6)/2, clamped to 0-1,
                // so 7 units gives 0.5.
                float t = Mathf.Clamp(((character.transform.position - crosshair.transform.position).magnitude - 6f) / 2f, 0f, 1f);
                vector = Vector3.Lerp(pos - base.transform.position, pos - playerWeaponController.firePoint.transform.position, t);
            }
            else
            {
                // Pad aim uses the last stick input with y negated.
                vector = CommonTools.MultiplyEachCoordinate(crosshair.LastPadInput, new Vector2(1f, -1f));
            }

            vector.Normalize();
            float z = Mathf.Atan2(vector.y, vector.x);

            // The angle is offset by π when the parent's x scale is positive, plus the firearm
            // deflection converted from degrees to radians; the result is converted back to
            // degrees below.
            if (base.transform.parent.localScale.x > 0f)
            {
                z -= Mathf.PI + 0.017453292f*playerWeaponController.firearm.upDeflactionAngle;
            }
            else
            {
                z -= 0.017453292f*playerWeaponController.firearm.upDeflactionAngle;
            }

            base.transform.rotation = Quaternion.AngleAxis(z * 57.29578f, Vector3.forward);
        }
    }

    /// <summary>
    /// Returns the point where a ray from the main camera through a screen position meets the plane
    /// at the given z.
    /// </summary>
    public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        Plane plane = new Plane(Vector3.forward, new Vector3(0f, 0f, z));
        plane.Raycast(ray, out float enter);
        return ray.GetPoint(enter);
    }
}
