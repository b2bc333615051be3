/*
 * Resolves a class name in stages: Type.GetType first, then each assembly's GetType with the
 * game's own assembly first. After that it scans all loaded types, first matching the full name
 * with nested '+' read as '.', and last matching the short name alone. Results, found or not, are
 * cached under the trimmed name, so a missing class is logged only once. LoadComponent adds the
 * type to a GameObject only when it is a Component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SydaVio
{
    // Finds the game's classes named in data (full or short name) and adds components by class name.
    public class CodeLoader : MonoBehaviour
    {
        private static CodeLoader m_Instance;
        private static Dictionary<string, Type> m_Cache = new Dictionary<string, Type>();

        public static CodeLoader instance
        {
            get
            {
                // Makes a host object on first use; the new component's Awake sets the instance
                // during AddComponent, so the getter returns it.
                if (m_Instance == null)
                    new GameObject("CodeLoader").AddComponent<CodeLoader>();
                return m_Instance;
            }
        }

        void Awake()
        {
            m_Instance = this;
            // The host object is kept across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        public Type LoadClass(string name)
        {
            Type type;
            if (string.IsNullOrEmpty(name))
                return null;
            name = name.Trim();
            if (m_Cache.TryGetValue(name, out type))
                return type;
            var game = typeof(CodeLoader).Assembly;
            var assemblies = new[] { game }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(x => x != game)).ToArray();
            // Input such as "Weapons.Foo" that fails here and has no full-name match falls back to
            // the first type named "Foo", in the order of the assemblies.
            type = Type.GetType(name) ?? assemblies.Select(x => x.GetType(name)).FirstOrDefault(x => x != null);
            if (type == null)
            {
                var dotted = name.Replace('+', '.');
                var shortName = dotted.Substring(dotted.LastIndexOf('.') + 1);
                var all = assemblies.SelectMany(GetTypes).ToArray();
                type = all.FirstOrDefault(x => x.FullName != null && x.FullName.Replace('+', '.') == dotted)
                    ?? all.FirstOrDefault(x => x.Name == shortName);
            }
            if (type == null)
                Debug.LogError("CodeLoader: class not found: " + name);
            m_Cache[name] = type;
            return type;
        }

        public Component LoadComponent(GameObject target, string className)
        {
            var type = LoadClass(className);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
                return null;
            return target.AddComponent(type);
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // An assembly that fails to load some types still gives its loadable ones instead
                // of ending the scan.
                return e.Types.Where(x => x != null);
            }
        }
    }
}
