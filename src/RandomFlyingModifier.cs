/*
 * On start, randomizes this flyer's navigation speed, acceleration, deceleration and kept player
 * distance within the inspector ranges, so copies of one prefab move differently.
 */
using UnityEngine;

[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(FlyingObject))]
public class RandomFlyingModifier : MonoBehaviour {
    FlyingObject flyingObject;
    PolyNavAgent polyNavAgent;

    public int minSpeed = 12;
    public int maxSpeed = 19;
    public int minplayerDistance = 13;
    public int maxPlayerDistance = 20;
    public float minAccelerationRate = 2;
    public float maxAccelerationRate = 5;
    public float minDecelerationRateRate = 1;
    public float maxDecelerationRateRate = 3;

	void Start () {
        flyingObject = GetComponent<FlyingObject>();
        polyNavAgent = GetComponent<PolyNavAgent>();

        // The int Random.Range excludes its max, so the defaults give speed 12 to 18 and distance
        // 13 to 19; the float ranges can return either end.
        polyNavAgent.maxSpeed = Random.Range(minSpeed, maxSpeed);
        flyingObject.minimumPlayerDistance = Random.Range(minplayerDistance, maxPlayerDistance);
        polyNavAgent.accelerationRate = Random.Range(minAccelerationRate, maxAccelerationRate);
        polyNavAgent.decelerationRate = Random.Range(minDecelerationRateRate, maxDecelerationRateRate);
    }	
}
