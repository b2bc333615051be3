/*
 * A process-wide, string-keyed event bus. Listeners register callbacks per event name, and Execute
 * calls every callback stored for that name, then every callback registered under "*", passing
 * them the real event name. It also remembers each name ever executed, whether or not anyone
 * listened, so IsEnevtExecuted can answer later. Both collections are created lazily and dropped
 * together by Unload.
 */
using System;
using System.Collections.Generic;

using SydaVio.Core;

using UnityEngine;

namespace SydaVio.Core
{
    public static class GlobalEvents
    {
        public delegate void GlobalEventDelegate(string event_name, object[] param);

        /// <summary>
        /// Created on first attach and null until then, so DetachFromEvent returns early and
        /// Execute stops after recording the name.
        /// </summary>
        private static Dictionary<string, EventContainer> events;

        private static List<string> alreadyExecuteEvent;

        public static void AttachToEvent(string name, Action<string, object[]> func)
        {
            if (events == null)
                events = new Dictionary<string, EventContainer>();

            if (events.ContainsKey(name))
            {
                events[name].Add(func);
            }
            else
            {
                EventContainer container = new EventContainer(name);
                container.Add(func);
                events.Add(name, container);
            }
        }

        public static void DetachFromEvent(string name, Action<string, object[]> func)
        {
            if (events == null)
                return;
            if (events.ContainsKey(name))
            {
                events[name].Del(func);
            }
        }

        public static void Execute(string name)
        {
            Execute(name, new object[0]);
        }

        public static bool IsEnevtExecuted(string name)
        {
            if (alreadyExecuteEvent == null)
                return false;

            return alreadyExecuteEvent.IndexOf(name) >= 0;
        }

        /// <summary>
        /// The name is recorded before the listener check, so an event with no listeners, or one
        /// fired before any attach, still counts as executed. Listeners for the specific name run
        /// before wildcard ones.
        /// </summary>
        public static void Execute(string name, params object[] param)
        {
            if (alreadyExecuteEvent == null)
                alreadyExecuteEvent = new List<string>();
            if(alreadyExecuteEvent.IndexOf(name) < 0)
                alreadyExecuteEvent.Add(name);

            if (events == null)
                return;

            if (events.ContainsKey(name))
            {
                events[name].Execute(param);
            }

            if (events.ContainsKey("*"))
            {
                events["*"].ExecuteOverrideName(name, param);
            }
        }

        public static void Unload()
        {
            events = null;
            alreadyExecuteEvent = null;
        }
    }
}
