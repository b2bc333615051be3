/*
 * Creates objects from a class path that CodeLoader resolves. It returns null for an empty path,
 * for an unresolved type, or when the created object is not a T.
 */
using SydaVio.Core;
using System;

namespace SydaVio.Helpers {
    public class InstancingHelper {
        public static T CreateInstanceByClasspath<T>(string classPath) where T:class
        {
            if (String.IsNullOrEmpty(classPath))
                return null;

            var type = CodeLoader.instance.LoadClass(classPath);
            if (type != null)
                return Activator.CreateInstance(type) as T;

            return null;
        }

        /// <summary>
        /// The args are passed to Activator, which picks the constructor matching them.
        /// </summary>
        public static T CreateInstanceByClasspath<T>(string classPath, params object[] args) where T : class
        {
            if (String.IsNullOrEmpty(classPath))
                return null;

            var type = CodeLoader.instance.LoadClass(classPath);
            if (type != null)
                return Activator.CreateInstance(type, args) as T;

            return null;
        }
    }
}
