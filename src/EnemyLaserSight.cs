/*
 * Aims a laser sight from the firearm's fire point along the line running from secondFirePoint
 * through that point, casting up to 400 units. The end marker moves to the first hit, hitsPlayer
 * records whether that hit was the player, and the beam sprite is stretched along x to the hit
 * distance.
 */
using UnityEngine;

public class EnemyLaserSight : MonoBehaviour
{
    public Transform endPoinTransform;

    public ShootingStateMachine shootingStateMachine;

    public Firearm firearm;

    private int layerMask;

    [HideInInspector]
    public bool hitsPlayer;

    private void Start()
    {
        // Bit 0 is Unity's Default layer, and the second bit is the Player layer.
        layerMask = 1 | (1 << LayerMask.NameToLayer("Player"));
    }

    private void Update()
    {
        float num = 400f;
        Vector3 vector = firearm.firePoint.position - shootingStateMachine.secondFirePoint.position;
        Vector3 position = firearm.firePoint.transform.position;
        Vector3 vector2 = position + vector.normalized * num;
        RaycastHit2D raycastHit2D = CommonTools.RaycastFromTo(position, vector2, layerMask);
        // On a miss, num stays at 400, the end point does not move, and hitsPlayer keeps its
        // previous value.
        if ((bool)(Object)raycastHit2D.collider)
        {
            num = raycastHit2D.distance;
            endPoinTransform.position = base.transform.position + vector.normalized * num;
            hitsPlayer = raycastHit2D.collider.gameObject == (Object)(object)GameData.FindInstance().sessionData.player.gameObject;
        }
        if (!shootingStateMachine.PlayerInCloseRange() && (bool)(Object)base.transform.parent.parent.parent)
        {
            // The negative x scale flips the sprite. Dividing by the sixth ancestor's x scale
            // offsets that ancestor's scaling. The length is left unchanged while the player is in
            // close range.
            base.transform.localScale = new Vector3((0f - num) / base.transform.parent.parent.parent.parent.parent.parent.localScale.x, base.transform.localScale.y, base.transform.localScale.z);
        }
    }

    /// <summary>
    /// Switches both the beam sprite and the first SpriteRenderer found under the end point.
    /// </summary>
    public void GraphicVisibility(bool enabled)
    {
        GetComponent<SpriteRenderer>().enabled = enabled;
        endPoinTransform.GetComponentInChildren<SpriteRenderer>().enabled = enabled;
    }
}
