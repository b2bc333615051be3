/*
 * Turns relative paths into absolute ones under the Unity data folder with forward slashes; rooted
 * paths are kept, with only their backslashes swapped.
 */
using System.IO;
using UnityEngine;

namespace SydaVio
{
    public static class PathUtils
    {
        public static string GetRootPath()
        {
            var root = Application.dataPath.Replace('\\', '/');
            // The trailing slash lets a relative path be appended directly.
            return root.EndsWith("/") ? root : root + "/";
        }

        public static string GetPath(this string relative)
        {
            if (string.IsNullOrEmpty(relative))
                return GetRootPath();
            relative = relative.Replace('\\', '/');
            return Path.IsPathRooted(relative) ? relative : GetRootPath() + relative.TrimStart('/');
        }
    }
}
