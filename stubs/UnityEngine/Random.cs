// Stand-in for the Unity engine: Random, a seeded random source (InitState sets the seed).
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Always seeded with 0, so every run repeats the same sequence; Unity picks a varying seed
        /// at startup.
        /// </summary>
        private static System.Random _random = new System.Random(0);

        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        public static float value
        {
            get { return _random.Next(0, 16777217) / 16777216f; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (min < max)
                return (int)(min + (long)(_random.NextDouble() * ((long)max - min)));
            return (int)(min - (long)(_random.NextDouble() * ((long)min - max)));
        }
    }
}
