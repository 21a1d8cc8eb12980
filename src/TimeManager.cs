using UnityEngine;

/// <summary>
/// Owns Time.timeScale while enabled: the bullet time modifier times a short damage slow-down.
/// GameMaster disables it while paused, so the pause keeps its scale of 0.
/// </summary>
public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Scales the old force values that are now turned into velocities (force * fixedDeltaTime *
    /// multiplier / mass).
    /// </summary>
    public static float LegacyForceMultiplier = 1f;

    [HideInInspector]
    public float bulletTimeModifier = 1f;

    private float damageTimeScale = 1f;
    private float damageTimeLeft;

    void Start()
    {
        ResetTime();
    }

    void Update()
    {
        // The slow-down lasts its duration in real time, whatever the scale.
        damageTimeLeft -= Time.unscaledDeltaTime;
        if (damageTimeLeft <= 0f)
        {
            damageTimeScale = 1f;
        }
        Time.timeScale = bulletTimeModifier * damageTimeScale;
    }

    /// <summary>
    /// Slows time to scale for duration seconds of real time, from the next frame on; a later
    /// call replaces the earlier one.
    /// </summary>
    public void SetDamageTime(float scale, float duration)
    {
        damageTimeScale = scale;
        damageTimeLeft = duration;
    }

    public void ResetTime()
    {
        bulletTimeModifier = 1f;
        damageTimeScale = 1f;
        damageTimeLeft = 0f;
    }
}
