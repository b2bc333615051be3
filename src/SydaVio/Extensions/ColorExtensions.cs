/*
 * Converts a Color to colon-separated "r:g:b:a" text and back. GetFromString expects exactly that
 * four-part layout, such as "1:0.5:0:1".
 */
using System;
using UnityEngine;

namespace SydaVio.Extensions
{
    public static class ColorExtensions
    {
		public static string GetString(this Color color)
		{
			return string.Format("{0}:{1}:{2}:{3}", color.r, color.g, color.b, color.a);
		}
		
		public static Color GetFromString(string s)
		{
			var parts = s.Split(new char[]{':'});
			return new Color(float.Parse(parts[0]),float.Parse(parts[1]),float.Parse(parts[2]),float.Parse(parts[3]));
		}
    }
}
