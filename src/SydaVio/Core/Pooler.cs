/*
 * Maps prefab names to ObjectPool children and records which pool handed out each object. A pool
 * is made either at once by CreatePool or on the first Fetch of a name registered by
 * CreateLazyPool, whose bundle, name, capacity and pmaterial go to onFirstFetch to get the prefab.
 * Release returns an object to its recorded pool and destroys anything not fetched here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Core
{
    // The game's pools by prefab name; a lazy pool gets its prefab from onFirstFetch when first needed.
    public class Pooler : MonoBehaviour
    {
        private class LazyPool
        {
            public string bundle;
            public int capacity;
            public string pmaterial;
        }

        /// <summary>
        /// With several subscribers, only the last one's returned prefab is used.
        /// </summary>
        public event Func<string, string, int, string, GameObject> onFirstFetch;

        private readonly Dictionary<string, ObjectPool> m_Pools = new Dictionary<string, ObjectPool>();
        private readonly Dictionary<string, LazyPool> m_Lazy = new Dictionary<string, LazyPool>();
        private readonly Dictionary<GameObject, ObjectPool> m_Owners = new Dictionary<GameObject, ObjectPool>();

        public void CreateLazyPool(string bundle, string name, int capacity, string pmaterial)
        {
            m_Lazy[name] = new LazyPool { bundle = bundle, capacity = capacity, pmaterial = pmaterial };
        }

        public ObjectPool CreatePool(GameObject prefab, int capacity)
        {
            GameObject holder = new GameObject(prefab.name);
            holder.transform.SetParent(transform, false);
            ObjectPool pool = holder.AddComponent<ObjectPool>();
            // The prefab itself moves under a new holder named after it and is deactivated only
            // after Setup has cloned it, so the first copies take the prefab's active state while
            // later ones start inactive unless the pool keeps its objects active.
            prefab.transform.SetParent(holder.transform, false);
            pool.Setup(prefab, capacity);
            prefab.SetActive(false);
            // A second pool under the same name replaces the first in the lookup; objects already
            // fetched still go back to their old pool through m_Owners.
            m_Pools[prefab.name] = pool;
            return pool;
        }

        // Makes the pool of a lazy entry now; false when the name is unknown or its prefab can't be made.
        public bool LazyInit(string name)
        {
            if (m_Pools.ContainsKey(name))
            {
                return true;
            }
            LazyPool lazy;
            if (!m_Lazy.TryGetValue(name, out lazy) || onFirstFetch == null)
            {
                return false;
            }
            GameObject prefab = onFirstFetch(lazy.bundle, name, lazy.capacity, lazy.pmaterial);
            if (prefab == null)
            {
                return false;
            }
            // CreatePool files the pool under prefab.name, so the prefab is renamed first to match
            // the name that was asked for.
            prefab.name = name;
            CreatePool(prefab, lazy.capacity);
            return true;
        }

        public GameObject Fetch(string name, bool activate = false)
        {
            if (string.IsNullOrEmpty(name) || !LazyInit(name))
            {
                Debug.LogWarning("Pooler: no pool " + name);
                return null;
            }
            ObjectPool pool = m_Pools[name];
            GameObject go = pool.Fetch(activate);
            m_Owners[go] = pool;
            return go;
        }

        // Gives an object back to its pool; one that came from no pool is destroyed.
        public void Release(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            ObjectPool pool;
            if (m_Owners.TryGetValue(go, out pool) && pool != null)
            {
                pool.Release(go);
                return;
            }
            Destroy(go);
        }

        public void ActivateAllObjects()
        {
            foreach (ObjectPool pool in m_Pools.Values)
            {
                pool.SetFreeActive(true);
            }
        }

        public void DeactivateAllObjects()
        {
            foreach (ObjectPool pool in m_Pools.Values)
            {
                pool.SetFreeActive(false);
            }
        }
    }
}
