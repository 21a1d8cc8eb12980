/*
 * Pushes the object along externalHitVelocity in FixedUpdate, fading out over 0.25 s after
 * timeSinceWasHit is reset.
 */
using UnityEngine;

public class HitKnockback : MonoBehaviour
{
    internal Vector2 externalHitVelocity;

    internal float timeSinceWasHit;

    private void FixedUpdate()
    {
        timeSinceWasHit += Time.fixedDeltaTime;
        // The factor is (1 − t/0.25)³, so it is 0.125 at 0.125 s and 0 from 0.25 s on.
        float time = 1f - Mathf.Clamp(timeSinceWasHit / 0.25f, 0f, 1f);
        base.transform.position += CommonTools.ToVector3(externalHitVelocity) * time * time * time * Time.fixedDeltaTime;
    }
}
