// Stand-in for the Unity engine (UnityEngine): Collision2D and ContactPoint2D, the data of a collision
// message. The stand-in raises no collision messages; a test builds these and calls the message itself.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    public class Collision2D
    {
        public Collision2D() { }

        public Collision2D(Collider2D collider, params ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts;
        }

        // The other collider in the collision, and its object.
        public Collider2D collider { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
