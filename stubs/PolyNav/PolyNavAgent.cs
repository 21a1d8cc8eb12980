// Stand-in for PolyNav (2D navigation asset): the agent. No path search: each frame it moves
// straight toward primeGoal at maxSpeed and turns its heading toward it at rotateSpeed.
using UnityEngine;

/// <summary>
/// mass, accelerationRate, decelerationRate and closerPointOnInvalid are never read here, so the
/// agent starts and stops at full maxSpeed, and SetDestination returns true for every goal, unlike
/// PolyNav, which can refuse an invalid one.
/// </summary>
public class PolyNavAgent : MonoBehaviour
{
    public float maxSpeed = 3.5f;
    public float mass = 20f;
    public float accelerationRate = 2f;
    public float decelerationRate = 2f;
    public float rotateSpeed = 350f;
    public bool closerPointOnInvalid = false;

    private bool hasGoal;
    private float heading;
    private float targetHeading;

    public Vector2 primeGoal { get; set; }

    public Vector2 movingDirection { get; private set; }

    public bool targetRotationReached
    {
        get { return Mathf.Abs(Mathf.DeltaAngle(heading, targetHeading)) < 0.01f; }
    }

    public bool SetDestination(Vector2 goal)
    {
        primeGoal = goal;
        hasGoal = true;
        return true;
    }

    public void Stop()
    {
        hasGoal = false;
        primeGoal = transform.position;
        movingDirection = Vector2.zero;
    }

    void Update()
    {
        if (!hasGoal)
        {
            return;
        }
        Vector2 position = transform.position;
        Vector2 toGoal = primeGoal - position;
        float step = maxSpeed * Time.deltaTime;
        if (toGoal.magnitude <= step)
        {
            transform.position = new Vector3(primeGoal.x, primeGoal.y, transform.position.z);
            hasGoal = false;
            movingDirection = Vector2.zero;
            return;
        }
        movingDirection = toGoal.normalized;
        position += movingDirection * step;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
        targetHeading = Mathf.Atan2(movingDirection.y, movingDirection.x) * Mathf.Rad2Deg;
        heading = Mathf.MoveTowardsAngle(heading, targetHeading, rotateSpeed * Time.deltaTime);
    }
}
