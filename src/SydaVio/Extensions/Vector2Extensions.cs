/*
 * Rotates a 2D vector counterclockwise about the origin by the angle a, given in radians.
 */
using UnityEngine;

namespace SydaVio.Extensions
{
    public static class Vector2Extensions
    {
		public static Vector2 RotateAroundY(this Vector2 vec, float a)
		{
			float nx = vec.x;
			float ny = vec.y;
			float nrx = (float)(Mathf.Cos(a) * nx - Mathf.Sin(a) * ny);
			float nry = (float)(Mathf.Sin(a) * nx + Mathf.Cos(a) * ny);

			// The Vector3 built here converts implicitly to the Vector2 return type, which drops
			// z.
			return new Vector3(nrx, nry);
		}
	}
}
