// Stand-in for Unity's player loop (not a Unity type): the host and tests drive frames with Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit }

        private const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, MethodInfo[]> lifecycle = new Dictionary<Type, MethodInfo[]>();
        private static readonly Dictionary<(Type, string), List<MethodInfo>> receivers = new Dictionary<(Type, string), List<MethodInfo>>();
        private static string pendingScene;
        private static long tick;
        private static float fixedTime;

        public static event Action frameEnded;
        public static event Action<string> sceneRequested;
        // A blank prefab placeholder was made for an asset (Resources, AssetBundle): the host may give it the parts
        // (children, built-in components) the game's code looks for in that art.
        public static event Action<string, GameObject> prefabMade;
        public static bool quitRequested { get; private set; }
        public static int errorCount { get; internal set; }
        public static int exceptionCount { get; internal set; }

        /// <summary>
        /// Each step is one frame of fixed length, 1/60 s unless given, where Unity measures the
        /// real time between frames.
        /// </summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            if (pendingScene != null) LoadPendingScene();
            RunStarts();
            float frameDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll(Msg.FixedUpdate);
                Physics.StepTriggers();
                Resume(0);
            }
            Time.deltaTime = frameDelta;
            CallAll(Msg.Update);
            Resume(1);
            Animator.StepAll();
            ParticleSystem.StepAll();
            CallAll(Msg.LateUpdate);
            GUILayout.BeginPass();
            CallAll(Msg.OnGUI);
            Resume(2);
            for (int guard = 0; guard < 100 && doomed.Exists(d => d.Value <= Time.time); guard++)
            {
                var due = doomed.FindAll(d => d.Value <= Time.time);
                doomed.RemoveAll(d => d.Value <= Time.time);
                foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
            }
            frameEnded?.Invoke();
        }

        /// <summary>
        /// Has no Unity counterpart: destroys the root objects and clears every list, counter and
        /// the active scene so that a run can start over.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (g.transform.parentTransform == null) DestroyNow(g);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            doomed.Clear();
            pendingScene = null;
            fixedTime = 0f;
            quitRequested = false;
            errorCount = 0;
            exceptionCount = 0;
            SceneManager.active = default(Scene);
            Time.ResetAll();
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        internal static void PrefabMade(string path, GameObject prefab) { prefabMade?.Invoke(path, prefab); }

        private static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            // The new scene's objects come only from sceneRequested handlers, such as the host's
            // placeholder list, and not from a scene asset as in Unity.
            foreach (GameObject g in objects.ToArray())
            {
                if (g.transform.parentTransform == null && !g.keep && !g.isAsset) DestroyNow(g);
            }
            SceneManager.active = new Scene(name);
            sceneRequested?.Invoke(name);
        }

        internal static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            // Only OnApplicationQuit is sent here. Unity then disables and destroys the objects,
            // but here no OnDisable or OnDestroy follows and the objects stay.
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.go.activeInHierarchy) Send(b, Msg.OnApplicationQuit);
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started || !b.on || b.destroyed) continue;
                b.started = true;
                if (Send(b, Msg.Start) is IEnumerator routine) b.StartCoroutine(routine);
            }
        }

        private static void CallAll(Msg m)
        {
            foreach (MonoBehaviour b in behaviours.FindAll(b => b.started && b.on))
            {
                if (b.on && !b.destroyed) Send(b, m);
            }
        }

        private static MethodInfo Find(Type t, string name, bool anyArity)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Methods))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= (anyArity ? 1 : 0)) return m;
                }
            }
            return null;
        }

        internal static object Send(MonoBehaviour b, Msg m)
        {
            Type t = b.GetType();
            if (!lifecycle.TryGetValue(t, out MethodInfo[] found))
            {
                found = new MethodInfo[Enum.GetValues(typeof(Msg)).Length];
                for (int i = 0; i < found.Length; i++) found[i] = Find(t, ((Msg)i).ToString(), false);
                lifecycle[t] = found;
            }
            return found[(int)m] == null ? null : Call(found[(int)m], b, null);
        }

        private static object Call(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool Message(MonoBehaviour b, string name, object value)
        {
            Type t = b.GetType();
            if (!receivers.TryGetValue((t, name), out List<MethodInfo> list))
            {
                list = new List<MethodInfo>();
                for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                {
                    foreach (MethodInfo m in k.GetMethods(Methods))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                    }
                }
                receivers[(t, name)] = list;
            }
            if (list.Count == 0) return false;
            MethodInfo best = list.Find(m => m.GetParameters().Length == 1 && value != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                ?? list.Find(m => m.GetParameters().Length == 0) ?? list[0];
            if (best.GetParameters().Length == 0)
            {
                Call(best, b, null);
                return true;
            }
            Type pt = best.GetParameters()[0].ParameterType;
            object arg = value;
            if (value == null || !pt.IsInstanceOfType(value))
            {
                try
                {
                    arg = value is IConvertible && typeof(IConvertible).IsAssignableFrom(pt) ? System.Convert.ChangeType(value, pt) : pt.IsValueType ? Activator.CreateInstance(pt) : null;
                }
                catch (Exception)
                {
                    Debug.LogError("Failed to call function " + name + " of class " + t.Name + ": the parameter does not match");
                    return true;
                }
            }
            Call(best, b, new[] { arg });
            return true;
        }

        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    more = false;
                }
                if (c.done) return;
                if (!more)
                {
                    c.done = true;
                    Coroutine p = c.parent;
                    if (p != null && !p.done && p.wait == c) Advance(p);
                    return;
                }
                object y = c.routine.Current;
                c.wait = y;
                c.frame = Time.frameCount;
                c.tick = tick;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                if (y is IEnumerator e)
                {
                    Coroutine child = c.owner.StartCoroutine(e);
                    if (child == null || child.done) continue;
                    c.wait = child;
                    child.parent = c;
                }
                else if (y is Coroutine other && other.parent == null)
                {
                    other.parent = c;
                }
                return;
            }
        }

        private static void Resume(int phase)
        {
            long pass = ++tick;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.tick >= pass) continue;
                object w = c.wait;
                bool due;
                if (phase == 0) due = w is WaitForFixedUpdate;
                else if (phase == 2) due = w is WaitForEndOfFrame;
                else if (w is WaitForFixedUpdate || w is WaitForEndOfFrame || c.frame >= Time.frameCount) due = false;
                else if (w is WaitForSeconds) due = Time.time >= c.until;
                else due = !(w is Coroutine other) || other.done;
                if (due) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void DestroyLater(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null)) doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject g)
            {
                if (g.dying) return;
                var list = new List<GameObject>();
                g.Collect(list, true);
                g.ChangeActivation(() => g.dying = true);
                foreach (GameObject x in list)
                {
                    foreach (Component c in x.components.ToArray()) Kill(c);
                    x.destroyed = true;
                }
                g.transform.parentTransform?.children.Remove(g.transform);
                objects.RemoveAll(x => x.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    b.dying = true;
                    MonoBehaviour.Refresh(b);
                }
                Kill(c);
                c.go.components.Remove(c);
                if (c is MonoBehaviour m) behaviours.Remove(m);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.awoken) Send(b, Msg.OnDestroy);
            }
            c.destroyed = true;
        }
    }
}
