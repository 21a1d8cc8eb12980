/*
 * Shakes this object's local position in FixedUpdate. DoShake sets an intensity that drops by 0.02
 * each fixed step. Each step moves x and y to a random point within that radius of OriginalPos.
 * With returnToInitialPosition the centre is the start position; otherwise it is re-read every
 * step.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public bool Shaking = false;
    private float ShakeDecay;
    private float ShakeIntensity;
    private Vector3 OriginalPos;
    public bool returnToInitialPosition;
    void Awake()
    {
        
    }
    // Use this for initialization
    void Start()
    {
        Shaking = false;
        if(returnToInitialPosition)
        OriginalPos = transform.localPosition;
    }

    void FixedUpdate()
    {
        if (ShakeIntensity > 0)
        {
            if(!returnToInitialPosition)
                OriginalPos = transform.localPosition;
            Vector3 add = OriginalPos +(Random.insideUnitSphere * ShakeIntensity);
            // The z position is kept from the current local position.
            transform.localPosition = new Vector3(add.x  ,add.y, transform.localPosition.z);

            // Example: an intensity of 0.5 lasts 25 fixed steps before Shaking clears.
            ShakeIntensity -= ShakeDecay;
        }
        else if (Shaking)
        {
            Shaking = false;
        }
    }

    public void DoShake(float intensity)
    {
        Shaking = false;
        if (!returnToInitialPosition)
            OriginalPos = transform.localPosition;
        ShakeIntensity = intensity;
        ShakeDecay = 0.02f;
        Shaking = true;
    }
}
