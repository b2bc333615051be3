/*
 * Small float helpers for percent chance, seconds to minutes, fractional part and linear
 * remapping.
 */
using UnityEngine;

namespace SydaVio.Helpers
{

    public static class MathfHelper
    {
        public static bool Chance(float percent)
        {
            return Random.Range(0f, 100f) < percent;
        }

        public static float SecToMin(float sec)
        {
            return sec / 60;
        }

        public static float Frac(float val)
        {
            // The int cast truncates toward zero, so Frac(-1.25) is -0.25.
            return val - (int)val;
        }

        public static float Remap(float low1, float high1, float val, float low2, float high2)
        {
            // E.g. Remap(0, 10, 5, 100, 200) gives 100 + 5 * 100 / 10 = 150.
            return low2 + (val - low1) * (high2 - low2) / (high1 - low1);
        }
    }

}
