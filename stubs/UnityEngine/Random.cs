// Stand-in for Unity's Random: a deterministic xorshift128 generator (same fixed seed at every start).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            seed = 0;
        }

        // Setting the seed restarts the sequence; reading it gives the current state (it changes as numbers are drawn).
        public static int seed
        {
            get { return (int)s0; }
            set
            {
                s0 = (uint)value;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // 0..1 inclusive.
        public static float value
        {
            get { return (Next() & 0x7FFFFFu) / 8388607f; }
        }

        // min inclusive, max exclusive (returns min when max <= min).
        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            return (int)(min + (long)(Next() % (uint)((long)max - min)));
        }

        // min and max inclusive.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }
    }
}
