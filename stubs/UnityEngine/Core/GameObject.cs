// Stand-in for Unity's GameObject (UnityEngine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep, dying, isAsset;
        internal bool activeSelfValue = true;

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string can be set here, where Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted here, where Unity allows only layers 0 to 31 and reports an error
        /// for others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return activeSelfValue; } internal set { activeSelfValue = value; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfValue || dying || destroyed) return false;
                Transform p = transform.parentTransform;
                return p == null ? !isAsset : p.go.activeInHierarchy;
            }
        }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/', 2);
            foreach (GameObject g in Engine.objects)
            {
                if (g.name != path[0] || !g.activeInHierarchy) continue;
                if (path.Length == 1) return g;
                Transform t = g.transform.Find(path[1]);
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (activeSelfValue != value) ChangeActivation(() => activeSelfValue = value);
        }

        internal void ChangeActivation(Action change)
        {
            var list = new List<GameObject>();
            Collect(list, true);
            var was = new bool[list.Count];
            for (int i = 0; i < list.Count; i++) was[i] = list[i].activeInHierarchy;
            change();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].activeInHierarchy != was[i]) list[i].RefreshBehaviours();
            }
        }

        internal void Collect(List<GameObject> list, bool inactiveToo)
        {
            if (!inactiveToo && !activeInHierarchy) return;
            list.Add(this);
            foreach (Transform c in transform.children.ToArray()) c.go.Collect(list, inactiveToo);
        }

        internal void RefreshBehaviours()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b) MonoBehaviour.Refresh(b);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (componentType == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) ReplaceTransform(new RectTransform { go = this });
                return transform;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType) || typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent cannot add a component of type " + componentType.Name + " to " + name);
                return null;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                // Unity's serializer gives a script's public arrays and lists an empty value, never null.
                foreach (var f in componentType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    if (f.IsInitOnly || f.GetValue(c) != null) continue;
                    if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
                Engine.behaviours.Add(b);
                MonoBehaviour.Refresh(b);
            }
            return c;
        }

        private void ReplaceTransform(Transform t)
        {
            Transform old = transform;
            t.m_pos = old.m_pos;
            t.m_rot = old.m_rot;
            t.m_scale = old.m_scale;
            t.parentTransform = old.parentTransform;
            t.children.AddRange(old.children);
            foreach (Transform c in t.children) c.parentTransform = t;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
            components[0] = t;
            transform = t;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var objs = new List<GameObject>();
            Collect(objs, includeInactive);
            var found = new List<T>();
            foreach (GameObject g in objs) found.AddRange(g.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = activeInHierarchy && Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var objs = new List<GameObject>();
            Collect(objs, false);
            bool received = false;
            foreach (GameObject g in objs) received |= g.Deliver(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        private bool Deliver(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && !b.destroyed) received |= Engine.Message(b, methodName, value);
            }
            return received;
        }
    }
}
