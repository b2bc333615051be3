/*
 * Decides which action is current, among the pushed ones and the idle one. Select picks the
 * winner, stops the old action and starts the new one. PushAction calls Select at once for instant
 * actions, and Update calls it every frame before ticking the current action and retiring it when
 * done. The busy flag keeps these calls from nesting, so pushes made inside action callbacks are
 * chosen on a later Update.
 */
using System.Collections.Generic;

namespace SydaVio.Components.ControlSystem.ActionMachine
{
    // Runs a character's actions: the pushed action of the highest priority (the first pushed among equals) is
    // current; a higher one pushed later takes over. With no pushed action left, the idle action runs.
    public class CharacterActionMachine
    {
        private readonly List<BaseAction> actions = new List<BaseAction>();
        private BaseAction idle;
        private BaseAction current;
        /// <summary>
        /// True between the current action's OnStartRunning and its stop; FixedUpdate and the stop
        /// calls depend on it.
        /// </summary>
        private bool running;
        private bool busy;

        public CharacterActionMachine(BaseAction idleAction)
        {
            idle = idleAction;
            current = idleAction;
        }

        public void PushAction(BaseAction action)
        {
            // Pushing an action already in the list does nothing, so it is never queued twice.
            if (actions.Contains(action))
            {
                return;
            }
            if (action.exclusive)
            {
                Flush();
            }
            actions.Add(action);
            action.OnPushed();
            if (action.instant && !busy)
            {
                busy = true;
                try
                {
                    Select();
                }
                finally
                {
                    busy = false;
                }
            }
        }

        public BaseAction GetCurrentAction()
        {
            return current;
        }

        public BaseAction GetIdleAction()
        {
            return idle;
        }

        public List<BaseAction> GetAllActions()
        {
            return new List<BaseAction>(actions);
        }

        public bool IsActionExists(string name)
        {
            return actions.Exists(a => a.name == name);
        }

        public int GetActionCount(string name)
        {
            return actions.FindAll(a => a.name == name).Count;
        }

        public bool IsEmpty()
        {
            return actions.Count == 0;
        }

        // Drops the waiting actions of that name (not the current one).
        public void RemoveQueued(string name)
        {
            foreach (BaseAction action in actions.FindAll(a => a.name == name && a != current))
            {
                actions.Remove(action);
                action.OnStopRunning();
            }
        }

        // Stops and drops every pushed action; the idle action takes over.
        public void Flush()
        {
            List<BaseAction> removed = new List<BaseAction>(actions);
            actions.Clear();
            // A current pushed action is stopped first, then the rest in list order. Idle becomes
            // current but only starts at the next Select; if idle was already current it keeps
            // running.
            if (current != idle)
            {
                removed.Remove(current);
                removed.Insert(0, current);
                current = idle;
                running = false;
            }
            foreach (BaseAction action in removed)
            {
                action.OnStopRunning();
            }
        }

        public void SetDefaultAction(BaseAction action)
        {
            // A current old idle is stopped if it had started, and the new one starts at the next
            // Select; otherwise only the fallback changes.
            if (current == idle)
            {
                if (running)
                {
                    idle.OnStopRunning();
                }
                current = action;
                running = false;
            }
            idle = action;
        }

        private void Select()
        {
            BaseAction next = idle;
            foreach (BaseAction action in actions)
            {
                // The first listed action beats idle whatever its priority, and later ones need
                // strictly higher priority, so the earliest pushed wins ties. For example, [move
                // 0, shoot 2, dash 2] gives shoot.
                if (next == idle || action.GetPriority() > next.GetPriority())
                {
                    next = action;
                }
            }
            // A current pushed action yields only to strictly higher priority. The replaced action
            // leaves the list unless it is continuous, and it gets OnStopRunning only if it had
            // started.
            if (next != current && (current == idle || next.GetPriority() > current.GetPriority()))
            {
                BaseAction previous = current;
                bool wasRunning = running;
                current = next;
                running = false;
                if (previous != idle && !previous.IsContinuous())
                {
                    actions.Remove(previous);
                }
                if (wasRunning)
                {
                    previous.OnStopRunning();
                }
            }
            if (!running)
            {
                running = true;
                current.OnStartRunning();
            }
        }

        public void Update()
        {
            if (busy)
            {
                return;
            }
            busy = true;
            try
            {
                Select();
                BaseAction action = current;
                // The action must still be current, since its own Update may push or flush; idle
                // is never retired. The second Select picks the next waiting action or restarts
                // idle.
                if (action.Update() && action == current && action != idle)
                {
                    actions.Remove(action);
                    current = idle;
                    running = false;
                    action.OnStopRunning();
                    Select();
                }
            }
            finally
            {
                busy = false;
            }
        }

        public void FixedUpdate()
        {
            if (running)
            {
                current.FixedUpdate();
            }
        }
    }
}
