/*
 * Walks the entity to a named location from its CharacterLocator. It succeeds when the Mover
 * reports no target left, and it fails when the entity starts already within the configured
 * distance.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AIBlock_MoveToLocation : BTNode
    {
        private Mover mover;
        private WeaponManager weaponManager;
        private CharacterLocator characterLocator;
        
        public AIBlock_MoveToLocation(GameEntity entity) : base(entity)
        {
            mover = entity.GetComponent<Mover>();
            weaponManager = entity.GetComponent<WeaponManager>();
            characterLocator = entity.GetComponent<CharacterLocator>();
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    Vector3 pos = characterLocator.GetLocation(GetConfigString("location"));
                    // Only positions farther than the "distance" config value (default 1) start a
                    // move; for example, a location 0.8 away fails at once with the default
                    // instead of succeeding.
                    if (Vector3.Distance(pos, entity.transform.position) > GetConfigFloat("distance", 1))
                    {
                        status = BTStatus.NODE_RUNNING;
                        mover.ResetMoveType();
                        mover.ResetSpeed();
                        // The current weapon's attack distance is passed as the Mover's stopping
                        // range.
                        mover.AddTarget(pos, weaponManager.GetCurrent().GetAttackDistance());
                    }
                    else
                    {
                        status = BTStatus.NODE_FAILURE;
                    }
                    break;
                }
                case BTStatus.NODE_RUNNING:
                {
                    if (!mover.IsHaveTarget())
                    {
                        mover.Stop();
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
                }
            }
        }
        public override void Stop()
        {
            base.Stop();
            // Status is forced to failure after the base stop, so an interrupted move never reads
            // as success.
            status = BTStatus.NODE_FAILURE;
            mover.Stop();
        }
    }
}
