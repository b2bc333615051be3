using SydaVio.Components.GDS;
using SydaVio.Interfaces;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Attackable components for simple objects
    /// </summary>
    public class EnvironmentAttackableComponent : BaseComponent, IAttackable
    {
        /// <summary>
        /// cached GDS component
        /// </summary>
        private GDSControlScript gdsScript = null;
        /// <summary>
        /// is attackable flag
        /// </summary>
        private bool isAttackable;

        /// <summary>
        /// wake up component
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            // The script is added in Awake, so every instance has one.
            gdsScript = gameObject.AddComponent<GDSControlScript>();
        }

        /// <summary>
        /// can attack the environment
        /// </summary>
        /// <param name="byEntity">who want to attack this</param>
        /// <returns></returns>
        public bool IsAttackable(GameEntity byEntity = null)
        {
            // A script result of 0 forces false and a positive result forces true. A negative
            // result, or having no script, falls back to the stored flag.
            if (gdsScript != null && gdsScript.HaveScript())
            {
                var b = gdsScript.IsAttackable(byEntity);
                if (b == 0)
                    return false;

                if (b > 0)
                    return true;
            }
            return isAttackable;
        }

        /// <summary>
        /// set up attackable flag
        /// </summary>
        /// <param name="flag">flag to set up</param>
        public void SetAttackableFlag(string flag)
        {
            // Only the exact lowercase string "true" sets the flag, and any other string clears
            // it.
            isAttackable = flag == "true";
        }

        /// <summary>
        /// Load environment attackable component
        /// </summary>
        /// <param name="storage">Where to load data</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // The config value is the default and a saved value overrides it, so SetAttackableFlag
            // survives save and load.
            isAttackable = Entity.config.GetBool("isAttackable", false);
            isAttackable = storage.GetBool("etc_attackable", isAttackable);
        }

        /// <summary>
        /// Save environment attackable component
        /// </summary>
        /// <param name="storage">Where to save data</param>
        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetBool("etc_attackable", isAttackable);
        }
    }
}
