// Stand-in for the Unity engine (UnityEngine): Random, its own seedable xorshift128 generator.
// Range(int, int) excludes its maximum; Range(float, float) and value include theirs.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s_x, s_y, s_z, s_w;

        /// <summary>
        /// The generator is seeded with 0 on first use, so every run draws the same sequence until
        /// it is reseeded. Unity seeds its generator differently at each start.
        /// </summary>
        static Random() { InitStateInternal(0); }

        internal static void InitStateInternal(int seed)
        {
            s_x = (uint)seed;
            s_y = s_x * 1812433253u + 1u;
            s_z = s_y * 1812433253u + 1u;
            s_w = s_z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y;
            s_y = s_z;
            s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
            return s_w;
        }

        // In [0, 1], both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max > min) return (int)(min + Next() % (long)((long)max - min));
            return (int)(min - Next() % (long)((long)min - max));
        }

        public static Vector2 insideUnitCircle
        {
            get {
                double angle = value * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get {
                double z = value * 2.0 - 1.0;
                double angle = value * 2.0 * Math.PI;
                double radius = Math.Cbrt(value);
                double ring = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(radius * ring * Math.Cos(angle)), (float)(radius * ring * Math.Sin(angle)), (float)(radius * z));
            }
        }
    }
}
