// Stand-in for Unity's AssetBundle (UnityEngine). The game's bundle files are art that does not exist here, so every
// bundle is blank: it lists no assets, and LoadAsset gives a blank placeholder named after the asset, once per name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            return new AssetBundle { name = System.IO.Path.GetFileNameWithoutExtension(path) };
        }

        public string[] GetAllAssetNames() { return new string[0]; }

        public T LoadAsset<T>(string name) where T : Object
        {
            Type t = typeof(T) == typeof(Object) ? typeof(GameObject) : typeof(T);
            Object o;
            if (!loaded.TryGetValue((name, t), out o) || !o) loaded[(name, t)] = o = Resources.Placeholder(name, t);
            return o as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) if (o) Destroy(o);
            loaded.Clear();
        }
    }
}
