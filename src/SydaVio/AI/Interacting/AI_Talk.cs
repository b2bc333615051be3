/*
 * A behaviour-tree node that plays a configured talk animation, stops the mover and then, on each
 * visit, turns the entity toward the player by driving the animator's "ai_turn" parameter. The
 * node succeeds once the state on animator layer 0 carries the "move" tag, whether or not the
 * entity faces the player by then.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Main.Interfaces;

namespace SydaVio.AI.Interacting
{
    internal class AI_Talk : BTNode
    {
        private IMover mover;
        
        private Animator animator;

        /// <summary>
        /// A smoothed turn value in the range -1 to 1, sent to the animator and reset to 0 when
        /// talking starts.
        /// </summary>
        private float turnAmount = 0f;
        
        public AI_Talk(GameEntity entity) : base(entity, null)
        {
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<IMover>();
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    PlayAnimation();
                    mover.Stop();
                    turnAmount = 0f;
                    break;
                case BTStatus.NODE_RUNNING:
                    // Only the horizontal direction is used, so height differences do not affect
                    // turning.
                    var direction = GameController.instance.playerEntity.cachedTransform.position - entity.cachedTransform.position;
                    direction.y = 0;
                    direction.Normalize();

                    // Vector3.Angle is unsigned (0 to 180); the sign is taken from the cross
                    // product and negated. A player 90 degrees to the right gives -90.
                    var angle = Vector3.Angle(entity.cachedTransform.forward, direction) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, direction).y);
                    // The angle divided by 90 is clamped, so -90 gives -1. This value is used only
                    // for its sign below.
                    var smoothedTurn = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90.0f, -1.0f, 1.0f), Time.deltaTime * 15.0f);
                    
                    // Within a 5 degree dead zone the turn is reset to 0, which stops the entity
                    // from oscillating around the player's direction.
                    if (Mathf.Abs(angle) < 5.0f)
                    {
                        turnAmount = 0f;
                    }
                    else
                    {
                        // Eases toward full turn at a rate of deltaTime * 15; at 60 fps that
                        // closes about a quarter of the gap per frame.
                        turnAmount = Mathf.Lerp(turnAmount, Mathf.Sign(smoothedTurn) < 0f ? -1 : 1, Time.deltaTime * 15.0f);
                    }

                    if (entity.IsAnimatorParameterExists("ai_turn"))
                    {
                        animator.SetFloat("ai_turn", turnAmount, .1f, Time.deltaTime);
                    }
                    
					if (animator.GetCurrentAnimatorStateInfo(0).IsTag("move"))
					{
						status = BTStatus.NODE_SUCCESS;
					}

                    break;
            }            
        }

        private void PlayAnimation()
        {
            animator.CrossFadeIfExist(GetConfigString("animationName"), 0.1f);
        }
    }
}
