namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // The hero lies dead: it outranks and drops every other action, and holds until the wake-up replaces it.
    public class PlayerActionDeath : BaseAction
    {
        /// <summary>
        /// Priority 100 sits just below the wake-up's 101.
        /// </summary>
        public PlayerActionDeath() : base(100, false, "death")
        {
            exclusive = true;
        }

        public override bool Update()
        {
            return false;
        }
    }
}
