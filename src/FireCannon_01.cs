using UnityEngine;

/// <summary>
/// Fire trap: its firearm shoots from the cannon out through the fire point once every pauseTime
/// seconds. delayFactor shifts the first shot by that share of the pause, so neighbouring cannons
/// can take turns; DeveloperTools sets pauseTime between minimumPauseTime and maximumPauseTime.
/// </summary>
public class FireCannon_01 : MonoBehaviour {

    public Firearm firearm;
    public float minimumPauseTime = 1f;
    public float maximumPauseTime = 3f;
    public float pauseTime = 3f;
    [Range(0f, 1f)]
    public float delayFactor;

    private float delay;
    private float currentTime;

    void Start() {
        if (!firearm) {
            firearm = GetComponentInChildren<Firearm>();
        }
        CalculateDelayAndCurrentTime();
    }

    void Update() {
        currentTime -= Time.deltaTime;
        if (currentTime <= 0) {
            firearm.shootingDirection = firearm.firePoint.position - transform.position;
            firearm.InitShoot();
            currentTime += pauseTime;
        }
    }

    /// <summary>
    /// Restarts the cycle for the current pauseTime, e.g. a pause of 2 with delayFactor 0.5 fires
    /// after 1 s and then every 2 s.
    /// </summary>
    public void CalculateDelayAndCurrentTime() {
        delay = delayFactor * pauseTime;
        currentTime = delay;
    }
}
