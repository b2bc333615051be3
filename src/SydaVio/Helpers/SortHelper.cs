/*
 * Comparison for sorting Transforms by name using string.CompareTo.
 */
using System;
using UnityEngine;

namespace SydaVio.Helpers
{
	public static class SortHelper
	{
		public static int SortTransformsByName(Transform t1, Transform t2) {
			return t1.name.CompareTo(t2.name);
		}
	}
}
