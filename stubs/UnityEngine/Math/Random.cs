// Stand-in for UnityEngine.Random: one shared, seedable System.Random behind Unity's static API
// (Range(int, int) excludes max, Range(float, float) and value include both ends).
namespace UnityEngine
{
    public static class Random
    {
        private const int Steps = 1 << 24;
        private static System.Random s_rng = new System.Random();

        // Restarts the sequence from a seed, for repeatable runs and tests.
        public static void InitState(int seed)
        {
            s_rng = new System.Random(seed);
        }

        // Uniform in [0, 1], both ends included.
        public static float value => s_rng.Next(0, Steps + 1) / (float)Steps;

        // An int in [min, max); min when they are equal; in (max, min] when max < min, as Unity does.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(s_rng.NextDouble() * ((long)maxExclusive - minInclusive)));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - (long)(s_rng.NextDouble() * ((long)minInclusive - maxExclusive)));
            }
            return minInclusive;
        }

        // A float in [min, max], both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return t >= 1f ? maxInclusive : minInclusive + (maxInclusive - minInclusive) * t;
        }
    }
}
