// Stand-in for the Unity engine: UnityEngine.Random over System.Random (not the engine).
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // A float in [min, max], both ends included, as in Unity.
        public static float Range(float min, float max)
        {
            float value = generator.Next(0, (1 << 24) + 1) / (float)(1 << 24);
            return min + (max - min) * value;
        }

        // An int in [min, max), or min when they are equal; (max, min] when max is below min, as in Unity.
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (min < max)
                return (int)(min + generator.NextInt64((long)max - min));
            return (int)(min - generator.NextInt64((long)min - max));
        }
    }
}
