/*
 * Random-selection helpers: a weighted index pick and a uniform element pick use
 * UnityEngine.Random, and GetDouble draws from a shared System.Random.
 */
using System;
using UnityEngine;

namespace SydaVio.Main.Helpers
{
	public class RandomHelper
	{
		static System.Random rand = new System.Random();

		/// <summary>
		/// Subtracts weights until the roll is used up: weights {1, 3} and roll 2.5 go to 1.5, then
		/// -1.5, returning 1.
		/// </summary>
		public static int SelectIndexByPriorities(float[] priorities)
		{
			var totalPriority = 0f;
			for (int i = 0; i < priorities.Length; i++)
			{
				totalPriority += priorities[i];
			}

			int result;
			float value = UnityEngine.Random.Range(0f, totalPriority);
			result = 0;
			while (value > 0f)
			{
				value -= priorities[result];
				result++;
			}

			return result - 1;
		}

        public static double GetDouble()
        {
            return rand.NextDouble();
        }

		public static T Choose<T>(T[] p)
		{
            return p[UnityEngine.Random.Range(0, p.Length)];
		}
	}
}
