// Stand-in for Unity's MonoBehaviour (UnityEngine).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, on, dying;

        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed || b.go == null) return;
            if (!b.awoken && b.go.activeInHierarchy && !b.dying)
            {
                b.awoken = true;
                Engine.Send(b, Engine.Msg.Awake);
                if (b.destroyed) return;
            }
            if (!b.go.activeInHierarchy) b.StopAllCoroutines();
            bool now = b.awoken && b.m_enabled && !b.dying && b.go.activeInHierarchy;
            if (now == b.on) return;
            b.on = now;
            Engine.Send(b, now ? Engine.Msg.OnEnable : Engine.Msg.OnDisable);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || dying || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            Engine.Advance(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines)
            {
                if (c.owner == this && c.routine == routine) c.done = true;
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines)
            {
                if (c.owner == this) c.done = true;
            }
        }
    }
}
