// Stand-in for the Unity engine (UnityEngine): Collider2D and its shapes (box, circle, polygon, edge).
// Each collider gives its world shape (transform position, rotation and lossyScale applied to the offset
// and points) to Physics2D's queries and to its bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        /// <summary>
        /// Only stored: no trigger messages are sent, while Unity sends OnTriggerEnter2D and its
        /// kin instead of collision messages for a trigger collider.
        /// </summary>
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // Axis-aligned box around the world shape; z is the object's, with no depth.
        public Bounds bounds
        {
            get {
                Shape2D shape = WorldShape();
                Vector2 lo, hi;
                if (!shape.GetExtremes(out lo, out hi)) {
                    lo = hi = (Vector2)transform.position;
                }
                Vector2 center = (lo + hi) * 0.5f;
                return new Bounds(new Vector3(center.x, center.y, transform.position.z), (Vector3)(hi - lo));
            }
        }

        internal virtual Shape2D WorldShape() { return new Shape2D(); }

        internal Vector2 ToWorld(Vector2 local)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 turned = transform.rotation * new Vector3(local.x * scale.x, local.y * scale.y, 0f);
            Vector3 position = transform.position;
            return new Vector2(position.x + turned.x, position.y + turned.y);
        }

        internal Vector2[] ToWorld(Vector2[] local)
        {
            Vector2[] world = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) world[i] = ToWorld(local[i] + offset);
            return world;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Shape2D WorldShape()
        {
            Vector2 h = size * 0.5f;
            Vector2[] corners = { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
            return Shape2D.Closed(ToWorld(corners));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape()
        {
            Vector3 scale = transform.lossyScale;
            float scaleMax = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            return Shape2D.Circle(ToWorld(offset), radius * scaleMax);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        // Starts as a unit square; the game sets its paths.
        readonly List<Vector2[]> paths = new List<Vector2[]> {
            new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }
        };

        // The first path.
        public Vector2[] points
        {
            get { return pathCount > 0 ? (Vector2[])paths[0].Clone() : new Vector2[0]; }
            set {
                paths.Clear();
                paths.Add((Vector2[])value.Clone());
            }
        }

        public int pathCount
        {
            get { return paths.Count; }
            set {
                while (paths.Count > value) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(new Vector2[0]);
            }
        }

        public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }

        public void SetPath(int index, Vector2[] points) { paths[index] = (Vector2[])points.Clone(); }

        internal override Shape2D WorldShape()
        {
            Shape2D shape = new Shape2D { closed = true };
            foreach (Vector2[] path in paths) shape.paths.Add(ToWorld(path));
            return shape;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = (Vector2[])value.Clone(); }
        }

        internal override Shape2D WorldShape() { return Shape2D.Open(ToWorld(m_Points)); }
    }
}
