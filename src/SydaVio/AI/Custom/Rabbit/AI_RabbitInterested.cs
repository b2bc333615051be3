/*
 * Sequence for a creature that, when not starving, picks a visible player that is not terrible,
 * moves to it, waits a fixed 30 s reload and plays an "Interesting" animation. The children share
 * the sequence's storage: the lookup node writes "target" there for the move node to use. The
 * interrupt check reports true only when such a player is visible and the starvation state is set.
 */
using System.Collections.Generic;
using SydaVio.AI.Moving;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.AI.Custom.Rabbit
{
	public class AI_RabbitInterested : BTSequence
	{
		private Vision vision;
        private StarvationComponent starvationComponent;
        public AI_RabbitInterested(GameEntity entity) : base (entity, null)
		{
			vision = entity.GetComponent<Vision>();
            starvationComponent = entity.GetComponent<StarvationComponent>();

            // Children run in this order. The first one passes only while the starvation state is
            // false, so the whole sequence is skipped while starving.
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (baseEntity, node) => !starvationComponent.GetState()),
                new AI_GetInterestingObject(entity),
                new AI_MoveToTarget(entity, true),
                new AI_Reload(entity, 30f),
                new AI_InterestingAction(entity)
            };

            // The lookup child writes to `parent.storage`, so its parent must be this sequence.
            SetParentToChilds();
		}

        public override bool RequestInterrupt()
        {
            // Builds the same list of visible players that are not terrible that the lookup child
            // uses. Here only its count matters.
            var entities = vision.GetVisibleEntitiesByTypes(new[] { "Player" });
            var players = new List<GameEntity>();
            for (int i = 0; i < entities.Length; i++)
            {
                if (!InteractionHelper.IsTerrible(entities[i]))
                {
                    players.Add(entities[i]);
                }
            }
            return players.Count > 0 && starvationComponent.GetState();
        }

		public class AI_GetInterestingObject : BTNode
		{
            private Vision vision;
			public AI_GetInterestingObject(GameEntity entity)
				:base(entity, null)
			{
                vision = entity.GetComponent<Vision>();
			}

			/// <summary>
			/// The scan happens only on the READY visit. The first player in the filtered list
			/// becomes the target, so with two candidates the one Vision returned first is chosen.
			/// </summary>
			public override void Visit()
			{
                if (status == BTStatus.NODE_READY)
                {
                    var entities = vision.GetVisibleEntitiesByTypes(new[] { "Player" });
                    var players = new List<GameEntity>();
                    for (int i = 0; i < entities.Length; i++)
                    {
                        if (!InteractionHelper.IsTerrible(entities[i]))
                        {
                            players.Add(entities[i]);
                        }
                    }
                    if (players.Count > 0)
                    {
                        parent.storage["target"] = players[0];
                        status = BTStatus.NODE_SUCCESS;
                    }
                    else
                    {
                        status = BTStatus.NODE_FAILURE;
                    }
                }

                // After a failed scan the node sleeps half a second before this node acts again.
                if (status == BTStatus.NODE_FAILURE) {
                    Sleep(0.5f);
                }
            }
		}

        public class AI_InterestingAction : BTNode
        {
            private Animator animator;
            /// <summary>
            /// Set once the animator has left "Idle", so that a later return to "Idle" can be read
            /// as the animation finishing.
            /// </summary>
            private bool isAnimationStarted;
            public AI_InterestingAction(GameEntity entity)
                : base(entity, null)
            {
                animator = entity.GetComponent<Animator>();
            }

            public override void Visit()
            {
                if (status == BTStatus.NODE_READY)
                {
                    animator.CrossFadeIfExist("Interesting", 0, -1);
                    status = BTStatus.NODE_RUNNING;
                }
                if (status == BTStatus.NODE_RUNNING)
                {
                    // The crossfade may not change the state on the same frame. For that reason
                    // the node first waits to see a non-Idle state, then waits for Idle again:
                    // Idle → Interesting → Idle gives success on that second Idle.
                    if (!isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        isAnimationStarted = true;
                    }

                    if (isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                }
            }
        }
	}
}
