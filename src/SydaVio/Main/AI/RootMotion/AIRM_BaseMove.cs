/*
 * Shared base for root-motion move nodes. It caches the entity's config, WeaponManager, IMover,
 * CharacterLocator and RelationshipComponent. Derived nodes call Running every frame to switch
 * between walking and running, and CheckIsAngry to confirm they still chase the priority enemy.
 * Stop drops the move type back to 0.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Helpers;
using UnityEngine;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_BaseMove : BTNode
    {
        protected IMover pu;
        protected EntityConfig config;
        protected CharacterLocator pv;
        protected WeaponManager weaponManager;
        protected RelationshipComponent relationshipComponent;

        public AIRM_BaseMove(GameEntity entity) : base(entity)
        {
            this.config = entity.config;
            weaponManager = entity.GetComponent<WeaponManager>();
            pu = entity.GetComponent<IMover>();
            this.pv = entity.GetComponent<CharacterLocator>();
            relationshipComponent = entity.GetComponent<RelationshipComponent>();
        }

        /// <summary>
        /// Switches move type with a gap between the two thresholds. Example: start 10, stop 5. A
        /// distance of 12 sets 1, 7 leaves the type unchanged, and 4 sets 0. With both defaults at
        /// 0, any distance above 0 sets 1.
        /// </summary>
        protected void Running(GameEntity target)
        {
            if (GetConfigBool("isRunEnabled", true))
            {
                float distanceRunStart = entity.config.GetFloat("moveRunDistanceStart", 0f);
                float distanceRunStop = entity.config.GetFloat("moveRunDistanceStop", 0f);
                var distance = target.GetEffectiveDistance(entity.gameObject);
                if (distance < distanceRunStop)
                    pu.SetMoveType(0f);
                else
                {
                    if (distance > distanceRunStart)
                        pu.SetMoveType(1f);
                }
            }
        }

        /// <summary>
        /// Compares by GUID, so this is true only while the target is the current priority enemy.
        /// </summary>
        protected bool CheckIsAngry(GameEntity target)
        {
            return relationshipComponent.GetPriorityEnemy() != null && relationshipComponent.GetPriorityEnemy().GUID == target.GUID;
        }

        public override void Stop()
        {
            // Resets the move type to 0 when the node is stopped.
            pu.SetMoveType(0f);
        }
    }
}
