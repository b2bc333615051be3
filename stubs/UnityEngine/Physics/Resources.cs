// Stand-in for Unity's Resources (UnityEngine). Unity's Resources folder (prefabs, materials, clips) has no files here:
// a text asset is read from <Application.dataPath>/data/Resources/<path>.txt|.xml|.bytes, any other asset is a blank
// placeholder named after the path's last part; a prefab is an empty asset GameObject (outside the scene, as
// Instantiate's source). Each path loads once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) { return Load(path, null); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            if (loaded.TryGetValue((path, systemTypeInstance), out o) && o) return o;
            TextAsset text = ReadText(path);
            if (systemTypeInstance == null || systemTypeInstance == typeof(Object)) o = text != null ? text : Placeholder(path, typeof(GameObject));
            else if (systemTypeInstance == typeof(TextAsset)) o = text;
            else o = Placeholder(path, systemTypeInstance);
            loaded[(path, systemTypeInstance)] = o;
            return o;
        }

        public static void UnloadUnusedAssets() { }

        static TextAsset ReadText(string path)
        {
            foreach (string ext in new[] { ".txt", ".xml", ".bytes" })
            {
                string f = Path.Combine(Application.dataPath, "data", "Resources", path + ext);
                if (File.Exists(f)) return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        // A blank asset of type t named after the path's last part; null when t can't be made without arguments.
        internal static Object Placeholder(string path, Type t)
        {
            string name = Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
            if (t == typeof(GameObject))
            {
                var prefab = new GameObject(name) { isAsset = true };
                Engine.PrefabMade(path, prefab);
                return prefab;
            }
            if (t == typeof(Material)) return new Material((Shader)null) { name = name };
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null || t.IsAbstract || !typeof(Object).IsAssignableFrom(t)) return null;
            var o = (Object)ctor.Invoke(null);
            o.name = name;
            return o;
        }
    }
}
