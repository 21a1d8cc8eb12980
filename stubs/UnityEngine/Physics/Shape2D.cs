// Stand-in for the Unity engine (UnityEngine): the stand-in's own world-space 2D shape of a collider
// (a circle, closed polygon paths or an open edge chain) and the geometry Physics2D answers from.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal class Shape2D
    {
        public bool isCircle;
        public Vector2 center;
        public float radius;
        public bool closed;
        public List<Vector2[]> paths = new List<Vector2[]>();

        public static Shape2D Circle(Vector2 center, float radius) { return new Shape2D { isCircle = true, center = center, radius = radius }; }

        public static Shape2D Closed(Vector2[] path)
        {
            Shape2D shape = new Shape2D { closed = true };
            shape.paths.Add(path);
            return shape;
        }

        public static Shape2D Open(Vector2[] chain)
        {
            Shape2D shape = new Shape2D();
            shape.paths.Add(chain);
            return shape;
        }

        public bool GetExtremes(out Vector2 lo, out Vector2 hi)
        {
            if (isCircle) {
                lo = center - new Vector2(radius, radius);
                hi = center + new Vector2(radius, radius);
                return true;
            }
            lo = new Vector2(float.MaxValue, float.MaxValue);
            hi = new Vector2(float.MinValue, float.MinValue);
            bool any = false;
            foreach (Vector2[] path in paths) {
                foreach (Vector2 p in path) {
                    lo = new Vector2(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y));
                    hi = new Vector2(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y));
                    any = true;
                }
            }
            return any;
        }

        // Segments of every path; closed paths join their last point to their first.
        IEnumerable<KeyValuePair<Vector2, Vector2>> Segments()
        {
            foreach (Vector2[] path in paths) {
                int count = closed ? path.Length : path.Length - 1;
                if (closed && path.Length < 3) continue;
                for (int i = 0; i < count; i++)
                    yield return new KeyValuePair<Vector2, Vector2>(path[i], path[(i + 1) % path.Length]);
            }
        }

        public bool Contains(Vector2 point)
        {
            if (isCircle) return (point - center).sqrMagnitude <= radius * radius;
            if (!closed) return false;
            // Even-odd rule over all paths, so inner paths are holes.
            bool inside = false;
            foreach (var segment in Segments()) {
                Vector2 a = segment.Key, b = segment.Value;
                if ((a.y > point.y) != (b.y > point.y)) {
                    float crossX = a.x + (point.y - a.y) / (b.y - a.y) * (b.x - a.x);
                    if (point.x < crossX) inside = !inside;
                }
            }
            return inside;
        }

        // Nearest hit along a ray of unit direction within maxDistance; a ray starting inside hits at 0.
        public bool Raycast(Vector2 origin, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = -direction;
            if (Contains(origin)) return true;
            if (direction == Vector2.zero) return false;

            if (isCircle) {
                Vector2 m = origin - center;
                float b = Vector2.Dot(m, direction);
                float c = Vector2.Dot(m, m) - radius * radius;
                float disc = b * b - c;
                if (disc < 0f) return false;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0f || t > maxDistance) return false;
                distance = t;
                normal = (origin + direction * t - center).normalized;
                return true;
            }

            bool found = false;
            float best = maxDistance;
            foreach (var segment in Segments()) {
                Vector2 a = segment.Key, edge = segment.Value - segment.Key;
                float denom = Cross(direction, edge);
                if (Math.Abs(denom) < 1E-12f) continue;
                Vector2 toA = a - origin;
                float t = Cross(toA, edge) / denom;
                float s = Cross(toA, direction) / denom;
                if (t < 0f || t > best || s < 0f || s > 1f) continue;
                best = t;
                found = true;
                Vector2 n = new Vector2(-edge.y, edge.x).normalized;
                normal = Vector2.Dot(n, direction) > 0f ? -n : n;
            }
            if (found) distance = best;
            return found;
        }

        public bool OverlapsCircle(Vector2 point, float r)
        {
            if (isCircle) return (point - center).sqrMagnitude <= (radius + r) * (radius + r);
            if (Contains(point)) return true;
            foreach (var segment in Segments())
                if (DistanceToSegment(point, segment.Key, segment.Value) <= r) return true;
            return false;
        }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float sqr = ab.sqrMagnitude;
            float t = sqr > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / sqr) : 0f;
            return (p - (a + ab * t)).magnitude;
        }
    }
}
