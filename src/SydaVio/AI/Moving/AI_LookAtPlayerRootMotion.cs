/*
 * Turns a root-motion entity toward the player with an animation and the "ai_turn" float while the
 * player is within the "distance" config value. Beyond that distance the node fails and calls
 * Sleep(1). RequestInterrupt uses the same distance with <=, and Stop cross-fades straight back to
 * "Move".
 */
using SydaVio.BTrees;
using SydaVio.Main.Interfaces;
using SydaVio.QuestSystem;
using UnityEngine;
using Mathf = UnityEngine.Mathf;
using SydaVio.Core;
using SydaVio.Extensions;
using Random = UnityEngine.Random;

namespace SydaVio.AI.Moving
{
    public class AI_LookAtPlayerRootMotion : BTNode
    {
        private IMover mover;
        private Animator animator;
        private float turnAmount;

        public AI_LookAtPlayerRootMotion(GameEntity entity) : base(entity) {
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<IMover>();

        }

        public override void Visit() {
            // Checked on every visit, so a running node fails as soon as the player moves past
            // "distance".
            if (entity.GetSimpleDistance(GameController.instance.playerEntity.gameObject) >
                GetConfigFloat("distance"))
            {
                status = BTStatus.NODE_FAILURE;
                Sleep(1);
            }
            else
            {
                switch (status) {
                case BTStatus.NODE_READY:
                {
                    status = BTStatus.NODE_RUNNING;
                    PlayAnimation();
                    mover.Stop();
                    turnAmount = 0;
                    break;
                }
                case BTStatus.NODE_RUNNING:
                {
                    Vector3 desirePosition = GameController.instance.playerEntity.cachedTransform.position - entity.cachedTransform.position;
                    desirePosition.y = 0;
                    desirePosition.Normalize();

                    // The negated cross-product y makes the angle negative for a player on the
                    // right and positive on the left; for example, 90 degrees left gives +90 and a
                    // clamped lean of 1.
                    float angle = Vector3.Angle(entity.cachedTransform.forward, desirePosition) *
                                  -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, desirePosition).y);

                    float leanTurnAmount = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90f, -1, 1),
                        Time.deltaTime * 15);

                    // A 10-degree dead zone sets the turn to 0; larger angles push turnAmount
                    // toward -1 or 1 by Time.deltaTime * 15, which at 60 fps closes a quarter of
                    // the gap per visit.
                    if (Mathf.Abs(angle) < 10)
                        turnAmount = 0;
                    else
                        turnAmount = Mathf.Lerp(turnAmount, Mathf.Sign(leanTurnAmount) < 0 ? -1 : 1, Time.deltaTime * 15);

                    if (entity.IsAnimatorParameterExists("ai_turn"))
                    {
                        animator.SetFloat("ai_turn", turnAmount, 0.1f, Time.deltaTime);
                    }

                    break;
                }
                }
            }


        }

        private void PlayAnimation()
        {
            // Zero-length cross-fade, so the animation switches at once.
            animator.CrossFadeIfExist(GetConfigString("animationName"), 0.0f);
        }

        public override void Stop()
        {
            animator.CrossFadeIfExist("Move", 0);
        }

        public override bool RequestInterrupt() {
            return entity.GetSimpleDistance(GameController.instance.playerEntity.gameObject) <=
                   GetConfigFloat("distance");
        }
    }
}
