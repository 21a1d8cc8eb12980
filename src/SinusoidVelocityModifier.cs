/*
 * Makes a Rigidbody2D weave along its starting direction. Each frame its velocity is reset to the
 * starting velocity plus a sine-shaped offset at right angles to it, and the object is turned to
 * face the result. Start captures the starting velocity, so that velocity must already be set when
 * Start runs.
 */
using UnityEngine;

public class SinusoidVelocityModifier : MonoBehaviour
{
    public float additionalVelocity = 5.0f;
    public float cycle = 1.0f;

    private Rigidbody2D thisRigidbody;

    private Vector3 initialVelocity;
    private Vector3 initialVelocityPerpendicular;

    private float currentTime;

    private Vector3 initialLocalScale;
    private bool isFlipped;
    private float rotation;

    // Use this for initialization
    void Start()
    {
        thisRigidbody = GetComponent<Rigidbody2D>();
        initialVelocity = (Vector3)thisRigidbody.velocity;
        initialVelocityPerpendicular = (Vector3)CommonTools.Rotate(CommonTools.ToVector2(initialVelocity), 90f).normalized;
        initialLocalScale = transform.localScale;
        // The period is stretched by a random factor from 1 to 1.25 per instance.
        cycle *= Random.Range(1.0f, 1.25f);

        Calculate();
        // Headings outside -90 to 90 degrees mirror the object on x and fold the angle by 180, so
        // 150 becomes -30.
        if (rotation < -90f)
        {
            rotation += 180f;
            transform.localScale = new Vector3(initialLocalScale.x * -1f, initialLocalScale.y, initialLocalScale.z);
            isFlipped = true;
        }
        if (rotation > 90f)
        {
            rotation -= 180f;
            transform.localScale = new Vector3(initialLocalScale.x * -1f, initialLocalScale.y, initialLocalScale.z);
            isFlipped = true;
        }

        // Starting at a quarter cycle puts the sine at its peak: with a cycle of 1, a time of 0.25
        // gives sin(π/2) = 1, the full additionalVelocity offset.
        currentTime = cycle / 4.0f;
    }

    // Update is called once per frame
    void Update()
    {
        currentTime += Time.deltaTime;
        Calculate();
        if (isFlipped)
        {
            rotation += 180f;
        }
        transform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);
    }

    void Calculate()
    {
        thisRigidbody.velocity = (Vector2)(initialVelocity + initialVelocityPerpendicular * Mathf.Sin(currentTime / cycle * Mathf.PI * 2) * additionalVelocity);
        Vector2 newVelocity = thisRigidbody.velocity.normalized;
        rotation = Mathf.Atan2(newVelocity.y, newVelocity.x) * Mathf.Rad2Deg;
    }
}
