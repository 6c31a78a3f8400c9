// Stand-in for the Unity engine: not the engine. Random: the engine's shared random numbers.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // A float in [0, 1].
        public static float value
        {
            get { return (float)generator.NextDouble(); }
        }

        // A float in [min, max].
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // An int in [min, max): the max is left out. When max <= min, min is returned.
        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            return generator.Next(min, max);
        }
    }
}
