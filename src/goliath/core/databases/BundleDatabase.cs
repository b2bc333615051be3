/*
 * Caches AssetBundles loaded from files by their relative path, and on Destroy unloads all of them
 * together with their loaded assets.
 */
using System.Collections.Generic;
using SydaVio;
using UnityEngine;

namespace goliath.core.databases
{
    // Asset bundles by path under the game root, each loaded once.
    public class BundleDatabase
    {
        private readonly Dictionary<string, AssetBundle> m_Bundles = new Dictionary<string, AssetBundle>();

        public AssetBundle GetBundle(string path)
        {
            AssetBundle bundle;
            // A cached bundle that has since been unloaded compares equal to null and is loaded
            // again, and a failed load is stored as null and retried on the next call.
            if (!m_Bundles.TryGetValue(path, out bundle) || bundle == null)
            {
                bundle = AssetBundle.LoadFromFile(PathUtils.GetPath(path));
                m_Bundles[path] = bundle;
            }
            return bundle;
        }

        public void Destroy()
        {
            foreach (AssetBundle bundle in m_Bundles.Values)
            {
                if (bundle != null)
                {
                    bundle.Unload(true);
                }
            }
            m_Bundles.Clear();
        }
    }
}
