/*
 * Walks the entity toward the stored target until it is within the current weapon's attack
 * distance at index 0. Every visit first checks that the target exists and is still the priority
 * enemy, so a change of enemy makes the node fail. While running, it updates run or walk each
 * frame and waits for the mover to finish.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Main.Helpers;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_MoveToTarget : AIRM_BaseMove
    {
        public AIRM_MoveToTarget(GameEntity entity) : base(entity)
        {
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            var target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            if (!CheckIsAngry(target))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;

                    pu.ResetMoveType();
                    
                    // Stopping distance is the current weapon's attack distance for index 0.
                    var distance = weaponManager.GetCurrent().GetAttackDistance(0);
                    pu.AddTarget(target.gameObject, distance);
                    

                    return;

                case BTStatus.NODE_RUNNING:

                    Running(target);

                    // Once the mover holds no target, IsGoodRequest decides the outcome: true
                    // means the entity arrived, so it faces the target and succeeds. False means
                    // it fails. While the mover still holds a target, the node keeps running.
                    if (!pu.IsHaveTarget() && pu.IsGoodRequest())
                    {
                        entity.SetRotateTarget(target.transform);
                        status = BTStatus.NODE_SUCCESS;
                    }
                    else if (!pu.IsHaveTarget() && !pu.IsGoodRequest())
                    {
                        status = BTStatus.NODE_FAILURE;
                    }
                    break;
            }
        }
    }
}
