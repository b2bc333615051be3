// Stand-in for Unity's Random (UnityEngine).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Generator = new System.Random();

        public static void InitState(int seed) { s_Generator = new System.Random(seed); }

        /// <summary>
        /// NextDouble never returns 1, so this value stays below 1, where Unity's value can be both
        /// 0 and 1.
        /// </summary>
        public static float value => (float)s_Generator.NextDouble();

        public static float Range(float min, float max) => min + (max - min) * (float)(s_Generator.Next(0x1000001) / (double)0x1000000);

        public static int Range(int min, int max) => max <= min ? min : s_Generator.Next(min, max);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do
                {
                    p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 p;
                do
                {
                    p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                }
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }
}
