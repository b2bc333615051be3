/*
 * Holds timers that each Update counts down while the game is unpaused; fastMode, shared by all
 * instances, zeroes them at once. A timer at zero sends its method as a message with its
 * TimerResult every frame until the receiver marks it complete. Timers are saved and loaded as
 * tab-joined strings.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components
{
    // Calls a method of the entity by message after a timeout, with a TimerResult, again each frame until the
    // method completes it. Group "extended" is called every frame with the time left.
    public class TimeManagerComponent : BaseComponent
    {
        public static bool fastMode = false;

        private class TimedAction
        {
            public string method;
            public string group;
            public TimerResult result;
        }

        private List<TimedAction> actions = new List<TimedAction>();

        public void Add(string method, float timeout, string param, string group)
        {
            actions.Add(new TimedAction { method = method, group = group, result = new TimerResult(param, timeout) });
        }

        public bool IsHaveAction(string method)
        {
            return actions.Exists(a => a.method == method);
        }

        public void Update()
        {
            if (GameController.isPaused || actions.Count == 0) return;

            // Looping over a copy lets receivers add timers and lets completed ones be removed
            // mid-loop; new timers count from the next frame.
            foreach (TimedAction action in actions.ToArray())
            {
                TimerResult result = action.result;
                // Clamped at zero, so an expired timer that isn't completed is called every frame.
                // For example, 0.5 s left with 0.2 s frames gives 0.3, 0.1, then 0 and the first
                // call.
                result.timeLeft = fastMode ? 0f : Mathf.Max(0f, result.timeLeft - Time.deltaTime);
                if (result.timeLeft <= 0f || action.group == "extended")
                {
                    gameObject.SendMessage(action.method, result, SendMessageOptions.DontRequireReceiver);
                    if (result.complete)
                    {
                        // Only the receiver sets complete, so with no receiver the timer stays.
                        actions.Remove(action);
                    }
                }
            }
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            string[] saved = new string[actions.Count];
            for (int i = 0; i < saved.Length; i++)
            {
                TimedAction a = actions[i];
                // Each entry holds method, seconds left in invariant culture, result name and
                // group; Load passes the name back as the param.
                saved[i] = string.Join("\t", a.method, a.result.timeLeft.ToString(CultureInfo.InvariantCulture), a.result.name, a.group);
            }
            storage.SetObject("timers", saved);
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            string[] saved = storage.GetObject("timers") as string[];
            if (saved == null) return;

            actions.Clear();
            foreach (string line in saved)
            {
                string[] p = line.Split('\t');
                Add(p[0], float.Parse(p[1], CultureInfo.InvariantCulture), p[2], p[3]);
            }
        }

        public override void OnUnload()
        {
            base.OnUnload();
            actions.Clear();
        }
    }
}
