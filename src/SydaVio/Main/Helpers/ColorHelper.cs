/*
 * Maps an index to a fixed palette of debug colors, wrapping indices past the end and returning
 * black for negatives.
 */
using UnityEngine;

namespace SydaVio.Main.Helpers
{
	internal class ColorHelper
	{
		static Color[] colors = new Color[]
		{
			Color.blue,
			Color.cyan,
			Color.gray,
			Color.green,
			Color.grey,
			Color.magenta,
			Color.red,
			Color.yellow
		};

		public static Color GetDebugColor(int idx)
		{
			if (idx < 0) return Color.black;

			while (idx >= colors.Length)
			{
				idx %= colors.Length;
			}

			return colors[idx];
		}
	}
}
