// Stand-in for the Unity engine (UnityEngine): Rigidbody2D and ForceMode2D. No simulation: the body keeps
// its values; forces change its velocity (and torques its angular velocity) at once.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;

        bool TakesForces { get { return simulated && !isKinematic; } }

        // Force acts over one fixed step; Impulse at once.
        float Step(ForceMode2D mode) { return mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime; }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!TakesForces) return;
            velocity += force / mass * Step(mode);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!TakesForces) return;
            velocity += force / mass * Step(mode);
            Vector2 arm = position - (Vector2)transform.position;
            AddTorque(arm.x * force.y - arm.y * force.x, mode);
        }

        // The rotational inertia is taken as the mass (the stand-in has no shape integration);
        // angularVelocity is in degrees per second, as in Unity.
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!TakesForces) return;
            angularVelocity += torque / mass * Step(mode) * Mathf.Rad2Deg;
        }

        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }
}
