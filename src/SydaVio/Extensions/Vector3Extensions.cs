/*
 * Vector3 helpers for rotation in the horizontal plane, random jitter, and a colon-separated text
 * form.
 */
using System;
using UnityEngine;

namespace SydaVio.Extensions
{
    public static class Vector3Extensions
    {

        // http://forum.unity3d.com/threads/vector3-rotation-around-y-axis.84690/
        public static Vector3 RotateAroundY(this Vector3 vec, float a)
        {
            float x = vec.x;
            float z = vec.z;
            float xp = Mathf.Cos(a) * x - Mathf.Sin(a) * z;
            float zp = Mathf.Sin(a) * x + Mathf.Cos(a) * z;
            return new Vector3(xp, vec.y, zp);
        }

        public static Vector3 Randomize(this Vector3 vec, float x, float y, float z) 
        {
            // Each axis moves by a uniform offset within ±half the given spread. The vector is a
            // struct copy, so the caller's vector is unchanged.
            vec.x += UnityEngine.Random.Range(0,x) - x/2;
            vec.y += UnityEngine.Random.Range(0,y) - y/2;
            vec.z += UnityEngine.Random.Range(0,z) - z/2;
            return vec;
        }

        public static string GetString(this Vector3 vec) 
        {
            // Produces x:y:z using the current culture's number format, which GetFromString reads
            // back.
            return string.Format("{0}:{1}:{2}", vec.x, vec.y, vec.z);
        }

        public static Vector3 GetFromString(this string s) 
        {
            string[] coords = s.Split(':');
            // Expects at least three colon-separated parts. Fewer parts throw an index error, and
            // malformed numbers make float.Parse throw.
            return new Vector3(float.Parse(coords[0]), float.Parse(coords[1]), float.Parse(coords[2]));
        }

    }
}
