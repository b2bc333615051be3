using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component of fragile objects
    /// Sends fragile messages when an entity with a sufficient
    /// damage class enters or leaves the trigger
    /// </summary>
    public class FragileComponent : BaseComponent
    {
        /// <summary>
        /// Minimal damage class
        /// </summary>
        private int minimal = 0;

        /// <summary>
        /// Component loads
        /// </summary>
        /// <param name="storage">Where to load data</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // Entities whose damage class is below this are ignored. With both defaults at 0, any
            // entity triggers.
            minimal = Entity.config.GetInt("damageClass", 0);
        }

        /// <summary>
        /// Entity touch colliider - Send message starting effect in entity
        /// </summary>
        /// <param name="other">Collider who touch this</param>
        void OnTriggerEnter(Collider other)
        {
            // Colliders without a game entity are ignored.
            var gameEntity = other.gameObject.GetGameEntity();

            if (gameEntity != null)
            {
                if (gameEntity.config.GetInt("damageClass", 0) < minimal)
                    return;

                // Sent to this object, and it is not an error when no receiver exists.
                gameObject.SendMessage("OnFragile", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Entity leave colliider - Send message ending effect in entity
        /// </summary>
        /// <param name="other">Collider who leave this</param>
        void OnTriggerExit(Collider other)
        {
            var gameEntity = other.gameObject.GetGameEntity();

            if (gameEntity != null)
            {
                // Uses the same threshold as enter, so exit messages follow only the entities that
                // caused enter messages.
                if (gameEntity.config.GetInt("damageClass", 0) < minimal)
                    return;

                gameObject.SendMessage("OnFragileExit", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
