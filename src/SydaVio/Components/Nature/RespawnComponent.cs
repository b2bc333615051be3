using SydaVio.Core;
using SydaVio.Interfaces;
using SydaVio.Main.Components.Character;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Respawn component for entities (enemies, environments)
    /// </summary>
    public class RespawnComponent : BaseComponent
    {
        /// <summary>
        /// Check need to respawn
        /// </summary>
        private bool isNeedRestore;
        /// <summary>
        /// Time of last reposition
        /// </summary>
        private float lastTime;

        /// <summary>
        /// Health zero event handler
        /// </summary>
        public void OnHealthZeroEvent()
        {
            // The time of death is recorded in game time, and the respawn delay is measured from
            // here.
            lastTime = GameController.instance.gameTime;
            isNeedRestore = true;
        }

        /// <summary>
        /// Update game entity instance, called every frame
        /// </summary>
        public override void OnUpdate()
        {
            if (isNeedRestore)
            {
                var playTime = GameController.instance.gameTime - lastTime;
                // respawnTime is read from config every frame. After a death at game time 100 with
                // respawnTime 30, health returns once game time reaches 130.
                if (playTime >= Entity.config.GetFloat("respawnTime"))
                {
                    isNeedRestore = false;
                    // Health is restored by adding the full maximum amount.
                    Entity.cachedHealthComponent.Increase(Entity.cachedHealthComponent.MaxAmount);
                }
            }
        }

        /// <summary>
        /// Save respawn data to storage
        /// </summary>
        /// <param name="storage">Where store data</param>
        public override void OnSave(SpaceStorage storage)
        {
            // Both values are saved so a pending respawn survives save and load.
            storage.SetFloat("lastTime", lastTime);
            storage.SetBool("isNeedRestore", isNeedRestore);
            base.OnSave(storage);
        }

        /// <summary>
        /// Load respawn data from storage
        /// </summary>
        /// <param name="storage">Where store data</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            isNeedRestore = storage.GetBool("isNeedRestore", false);
            lastTime = storage.GetFloat("lastTime", 0);
        }
    }
}
