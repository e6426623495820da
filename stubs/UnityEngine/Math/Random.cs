// Stand-in for UnityEngine (Unity engine API): Random, an xorshift128 generator, the same sequence for the same seed.
namespace UnityEngine
{
    public static class Random
    {
        static int _seed;
        static uint s0, s1, s2, s3;

        /// <summary>
        /// Starts from seed 0, so every run gives the same sequence, unlike Unity, which seeds its
        /// generator differently at each start.
        /// </summary>
        static Random() { seed = 0; }

        public static int seed
        {
            get { return _seed; }
            set
            {
                _seed = value;
                s0 = (uint)value;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }

        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            uint r = Next();
            return max > min ? min + (int)(r % (uint)(max - min)) : min - (int)(r % (uint)(min - max));
        }
    }
}
