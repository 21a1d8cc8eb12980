// Stand-in for the Unity engine (UnityEngine): Physics2D queries and RaycastHit2D. No simulation: the
// queries answer from the world shapes of the live, enabled colliders on the layers asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }

        // As in Unity: the transform of the hit collider's rigidbody when it has one, else of the collider.
        public Transform transform
        {
            get {
                if (collider == null) return null;
                Rigidbody2D body = collider.GetComponentInParent<Rigidbody2D>();
                return body != null ? body.transform : collider.transform;
            }
        }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public class Physics2D
    {
        // Unity's default: every layer but "Ignore Raycast".
        const int DefaultLayers = ~(1 << 2);

        /// <summary>
        /// Only stored: with no simulation, no body falls under it, while Unity applies it to
        /// dynamic bodies every physics step.
        /// </summary>
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> ignoredPairs = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
        static readonly HashSet<KeyValuePair<int, int>> ignoredLayers = new HashSet<KeyValuePair<int, int>>();

        // Back to the start state (for the stand-in's reset).
        internal static void ResetState()
        {
            gravity = new Vector2(0f, -9.81f);
            ignoredPairs.Clear();
            ignoredLayers.Clear();
        }

        static IEnumerable<Collider2D> LiveColliders(int layerMask)
        {
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>()) {
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0)
                    yield return collider;
            }
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        // Every collider on the ray (its nearest point), nearest first.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultLayers)
        {
            Vector2 unit = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in LiveColliders(layerMask)) {
                float hitDistance;
                Vector2 normal;
                if (!collider.WorldShape().Raycast(origin, unit, distance, out hitDistance, out normal)) continue;
                hits.Add(new RaycastHit2D {
                    collider = collider,
                    point = origin + unit * hitDistance,
                    normal = normal,
                    distance = hitDistance,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : hitDistance / distance
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultLayers)
        {
            foreach (Collider2D collider in LiveColliders(layerMask))
                if (collider.WorldShape().OverlapsCircle(point, radius)) return collider;
            return null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultLayers)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D collider in LiveColliders(layerMask))
                if (collider.WorldShape().OverlapsCircle(point, radius)) found.Add(collider);
            return found.ToArray();
        }

        // Recorded only: the stand-in simulates no contacts for them to change.
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            Record(ignoredPairs, new KeyValuePair<Collider2D, Collider2D>(collider1, collider2), new KeyValuePair<Collider2D, Collider2D>(collider2, collider1), ignore);
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return ignoredPairs.Contains(new KeyValuePair<Collider2D, Collider2D>(collider1, collider2));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            Record(ignoredLayers, new KeyValuePair<int, int>(layer1, layer2), new KeyValuePair<int, int>(layer2, layer1), ignore);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayers.Contains(new KeyValuePair<int, int>(layer1, layer2));
        }

        static void Record<T>(HashSet<T> set, T pair, T mirrored, bool ignore)
        {
            if (ignore) { set.Add(pair); set.Add(mirrored); }
            else { set.Remove(pair); set.Remove(mirrored); }
        }
    }
}
