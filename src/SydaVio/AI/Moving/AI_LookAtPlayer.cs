/*
 * Turns the entity toward the player's current character while that character stays within a fixed
 * 6 units, and succeeds when the character walks away. RequestInterrupt asks to run whenever the
 * character is closer than 6.
 */
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_LookAtPlayer : BTNode
    {
        private IMover mover;
        /// <summary>
        /// Cleared only on success. A value left by an interrupted run lets the next ready visit
        /// start running even when the player is far, and the running check then succeeds at once.
        /// </summary>
        private GameEntity currentTarget;

        public AI_LookAtPlayer(GameEntity entity) : base(entity)
        {
            mover = entity.GetComponent<IMover>();
        }

        public override void Visit()
        {
            switch (status) {
                case BTStatus.NODE_READY:
                {
                    var target = GameController.instance.playerEntity.GetCurrentCharacter();
                    // Strict comparisons: at exactly 6 units the ready step does not pick the
                    // target and the running step does not end.
                    if (entity.GetSimpleDistance(target.gameObject) < 6)
                    {
                        currentTarget = target;
                    }
                    if (currentTarget != null)
                    {
                        status = BTStatus.NODE_RUNNING;
                        mover.Stop();
                    }
                    else
                    {
                        status = BTStatus.NODE_FAILURE;
                    }
                    break;
                }
                case BTStatus.NODE_RUNNING:
                {
                    mover.SetRotateTarget(currentTarget.transform);
                    if (entity.GetSimpleDistance(currentTarget.gameObject) > 6)
                    {
                        currentTarget = null;
                        status = BTStatus.NODE_SUCCESS;
                    }

                    break;
                }
            }
        }

        public override bool RequestInterrupt()
        {
            var target = GameController.instance.playerEntity.GetCurrentCharacter();
            return entity.GetSimpleDistance(target.gameObject) < 6;
        }
    }
}
