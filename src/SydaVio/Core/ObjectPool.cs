/*
 * Keeps spare copies of one prefab on a stack. Setup fills the stack with count copies, Fetch pops
 * one or instantiates a new one when none is left and sends it OnFetch, and Release sends
 * OnRelease, puts the copy back under the pool and pushes it. Copies are created as children of
 * the pool's object and keep the prefab's name. Once ActivateObjects has run, new copies start
 * active and SetFreeActive(false) does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Core
{
    // A pool of copies of one prefab, children of the pool's object; it grows when all copies are in use.
    public class ObjectPool : MonoBehaviour
    {
        private GameObject m_Prefab;
        private readonly Stack<GameObject> m_Free = new Stack<GameObject>();
        private bool m_KeepActive;

        public void Setup(GameObject prefab, int count)
        {
            m_Prefab = prefab;
            for (int i = 0; i < count; i++)
            {
                m_Free.Push(Create());
            }
        }

        private GameObject Create()
        {
            GameObject go = Instantiate(m_Prefab);
            go.name = m_Prefab.name;
            go.transform.SetParent(transform, false);
            if (m_KeepActive)
            {
                go.SetActive(true);
            }
            return go;
        }

        public GameObject Fetch(bool activate = false)
        {
            GameObject go = null;
            // Destroyed copies still on the stack compare equal to null, so they are popped and
            // dropped until a live copy turns up or the stack is empty.
            while (go == null && m_Free.Count > 0)
            {
                go = m_Free.Pop();
            }
            if (go == null)
            {
                go = Create();
            }
            if (activate)
            {
                go.SetActive(true);
            }
            go.SendMessage("OnFetch", SendMessageOptions.DontRequireReceiver);
            return go;
        }

        public void Release(GameObject go)
        {
            // A copy that is already on the free stack is not pushed again, so it can't be handed
            // to two callers.
            if (go == null || m_Free.Contains(go))
            {
                return;
            }
            go.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
            if (go.transform.parent != transform)
            {
                go.transform.SetParent(transform, false);
            }
            m_Free.Push(go);
        }

        // Keeps this pool's copies active from now on (effects that idle in place), untouched by DeactivateObjects.
        public void ActivateObjects()
        {
            m_KeepActive = true;
            SetFreeActive(true);
        }

        public void SetFreeActive(bool active)
        {
            if (!active && m_KeepActive)
            {
                return;
            }
            foreach (GameObject go in m_Free)
            {
                if (go != null)
                {
                    go.SetActive(active);
                }
            }
        }
    }
}
