// Stand-in for UnityEngine.Random: one shared generator; setting seed restarts it, so a seed
// gives the same sequence every time.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int _seed = Environment.TickCount;
        private static System.Random _random = new System.Random(_seed);

        public static int seed
        {
            get { return _seed; }
            set { _seed = value; _random = new System.Random(value); }
        }

        /// <summary>A number in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (float)(_random.Next() / (double)(int.MaxValue - 1)); }
        }

        /// <summary>A number in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max): max is excluded; min when max &lt;= min.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }
    }
}
