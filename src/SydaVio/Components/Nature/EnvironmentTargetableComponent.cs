using SydaVio.Main.Interfaces;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component for make this object targetable
    /// </summary>
    public class EnvironmentTargetableComponent : BaseComponent, ITargetable
    {
        /// <summary>
        /// Is targetable flag
        /// </summary>
        bool isTargetable = false;

        /// <summary>
        /// Is this targetable object
        /// </summary>
        /// <param name="byEntity">Who want to target this entity</param>
        /// <returns>Is targetable flag</returns>
        public bool IsTargetable(GameEntity byEntity = null)
        {
            // byEntity is ignored, so every caller gets the same answer.
            return isTargetable;
        }

        /// <summary>
        /// Set targetable flag
        /// </summary>
        /// <param name="flag">Flag to set</param>
        public void SetTargetableFlag(string flag)
        {
            // Only the exact lowercase string "true" sets the flag.
            isTargetable = flag == "true";
        }

        /// <summary>
        /// Load component
        /// </summary>
        /// <param name="storage">Where to load</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // The config default is false, and the saved "etc_targetable" overrides it, so
            // SetTargetableFlag changes survive save and load.
            isTargetable = Entity.config.GetBool("isTargetable", false);
            isTargetable = storage.GetBool("etc_targetable", isTargetable);
        }

        /// <summary>
        /// Save component
        /// </summary>
        /// <param name="storage">Where to save data</param>
        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetBool("etc_targetable", isTargetable);
        }
    }
}
