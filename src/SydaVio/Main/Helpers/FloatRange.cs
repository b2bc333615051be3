/*
 * Holds a lower and upper float bound, and each Get call draws a new random value between them
 * using Unity's random generator.
 */
using System;
using UnityEngine;

namespace SydaVio.Main.Helpers
{
    public struct FloatRange
    {
        private float min;
        private float max;

        public FloatRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float Get()
        {
            return UnityEngine.Random.Range(this.min, this.max);
        }
    }
}
