namespace SydaVio.Components.ControlSystem.ActionMachine
{
    // One thing a character does (move, attack, be stunned...), run by a CharacterActionMachine. The action of the
    // highest priority runs; instant: it takes over as soon as it is pushed (else at the machine's next Update);
    // exclusive: pushing it drops every other action; continuous: when outranked it waits and runs again later.
    public class BaseAction
    {
        public int priority;
        public bool instant = true;
        public bool exclusive = false;
        public bool continuous;
        public string name;

        /// <summary>
        /// This is set only by the base OnStartRunning and never reset. Overrides must call the
        /// base, or IsStarted stays false and the cleanup in their stop handlers is skipped.
        /// </summary>
        private bool started;

        public BaseAction(int priority, bool continuous, string name)
        {
            this.priority = priority;
            this.continuous = continuous;
            this.name = name;
        }

        public bool IsStarted()
        {
            return started;
        }

        public virtual void OnPushed()
        {
        }

        public virtual void OnStartRunning()
        {
            started = true;
        }

        // Called when the action leaves the machine or is outranked, whether it has started or not (see IsStarted).
        public virtual void OnStopRunning()
        {
        }

        // Runs each frame while the action is current; true when it is done.
        public virtual bool Update()
        {
            return true;
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void OnEvent(object data)
        {
        }

        /// <summary>
        /// This returns the constructor's flag unless a subclass overrides it.
        /// </summary>
        public virtual bool IsContinuous()
        {
            return continuous;
        }

        public virtual int GetPriority()
        {
            return priority;
        }
    }
}
