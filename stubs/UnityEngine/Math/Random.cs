// Stand-in for the Unity engine's Random, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>One shared generator; setting seed starts it over, so the same seed gives the same numbers.</summary>
    public static class Random
    {
        private static int _seed = Environment.TickCount;
        private static System.Random _random = new System.Random(_seed);

        public static int seed
        {
            get { return _seed; }
            set
            {
                _seed = value;
                _random = new System.Random(value);
            }
        }

        /// <summary>A number from 0 to 1, both ends included.</summary>
        public static float value
        {
            get { return (float)(_random.Next(0, 0x1000001) / (double)0x1000000); }
        }

        /// <summary>A float from min to max, both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int from min (included) to max (left out); min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min < max)
            {
                return (int)(min + (long)(_random.NextDouble() * ((long)max - min)));
            }
            return (int)(min - (long)(_random.NextDouble() * ((long)min - max)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = _random.NextDouble() * Math.PI * 2;
                double radius = Math.Sqrt(_random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }
}
