/*
 * Walks the mech to within weapon attack distance of the stored target, then locks its rotation
 * onto the target and stops. Each failed precondition also calls Sleep(5f) on the parent before
 * returning.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Main.AI.Moving;


namespace SydaVio.Main.AI.Custom.Mech
{
    public class AI_MechMove : AI_BaseMoveNode
    {
        public AI_MechMove(GameEntity entity)
            : base(entity)
        {
        }

        public override void Visit()
        {
            if(!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                parent.Sleep(5f);
                return;
            }

            GameEntity localTarget = parent.storage["target"] as GameEntity;
            if(localTarget == null)
            {
                status = BTStatus.NODE_FAILURE;
                parent.Sleep(5f);
                return;
            }

            // The 20-unit limit is measured between the player entity and the target, not from the
            // mech. Example: with the player 25 units from the target, the mech clears its enemy
            // relations and fails.
            float distance = Vector3.Distance(GameController.instance.playerEntity.cachedTransform.position, localTarget.cachedTransform.position);
            if(distance > 20f)
            {
                entity.GetComponent<RelationshipComponent>().ClearByType("enemy");
                status = BTStatus.NODE_FAILURE;
                parent.Sleep(5f);
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    status = BTStatus.NODE_RUNNING;
                    entity.ResetMoveType();
                    entity.ResetSpeed();

                    // ResetMoveType and ResetSpeed come first, then the move target is set with
                    // the current weapon's attack distance as its range.
                    entity.SetMoveTarget(localTarget.gameObject, weaponManager.GetCurrent().GetAttackDistance());
                    break;
                }
                case BTStatus.NODE_RUNNING:
                {
                    Running(localTarget);

                    // Arrival is detected by the move target having been dropped. The mech then
                    // turns to face the target at rotateLocking speed, stops and succeeds.
                    if(!entity.IsHaveMoveTarget())
                    {
                        entity.SetRotateTarget(localTarget.transform, Mover.rotateLocking);
                        entity.StopMover();
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
                }
            }
        }
    }
}
