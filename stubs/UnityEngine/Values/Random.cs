// Stand-in for UnityEngine.Random (Unity engine), for running the game's scripts headless.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = new System.Random(0);

        // Reseeds the generator (as Unity's Random.InitState), so runs and tests repeat.
        public static void InitState(int seed) { _rng = new System.Random(seed); }

        public static float value => (float)_rng.NextDouble();

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + _rng.Next(maxExclusive - minInclusive);
            if (minInclusive > maxExclusive) return minInclusive - _rng.Next(minInclusive - maxExclusive);
            return minInclusive;
        }

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }
}
