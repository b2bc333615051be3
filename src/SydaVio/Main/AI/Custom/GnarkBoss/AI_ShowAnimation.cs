/*
 * Plays a named animator state and holds the mover still until it ends, with an optional callback
 * fired by a named animation event. Visit fails at once for an empty name or a state missing from
 * layer 0. Otherwise it cross-fades over 0.1 and succeeds once the animator has entered a state
 * tagged cast and then left it.
 */
using System;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_ShowAnimation : BTNode
    {
        public delegate void OnEndAnimation();

        private OnEndAnimation OnEndAnimationCallback;
        private string animationName;
        private string endMarker;

        private Animator animator;
        private IMover mover;

        private bool isAnimationStarted;

        public AI_ShowAnimation(GameEntity entity, string animationName, OnEndAnimation onEndAnimationCallback = null, string endMarker = null)
            : base(entity)
        {
            this.animationName = animationName;
            
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<IMover>();

            OnEndAnimationCallback = onEndAnimationCallback;
            this.endMarker = endMarker;
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    if (string.IsNullOrEmpty(animationName))
                    {
                        status = BTStatus.NODE_FAILURE;
                        return;
                    }

                    // The hash of the plain name is checked on layer 0, the same layer the
                    // cross-fade targets.
                    if (!animator.HasState(0, Animator.StringToHash(animationName)))
                    {
                        status = BTStatus.NODE_FAILURE;
                        return;
                    }

                    isAnimationStarted = false;
                    animator.CrossFadeIfExist(animationName, 0.1f, 0);
                    status = BTStatus.NODE_RUNNING;
                    mover.Stop();
                    break;
                }

                case BTStatus.NODE_RUNNING:
                {
                    // Stop is called on every running tick, not only at the start, to keep the
                    // mover stopped throughout the animation.
                    mover.Stop();

                    if (!isAnimationStarted)
                    {
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("cast");
                    }

                    // The played state must carry the cast tag. If it never does,
                    // isAnimationStarted stays false and the node keeps running.
                    if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("cast"))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
                }
            }
        }

        public override void OnEvent(System.Object data)
        {
            base.OnEvent(data);

            string func = (string)data;
            // The callback runs only when an endMarker was given and the event string equals it.
            // This happens after base.OnEvent has seen the event.
            if (func != null && !string.IsNullOrEmpty(endMarker) && func == endMarker)
            {
                if (OnEndAnimationCallback != null)
                {
                    OnEndAnimationCallback();
                }
            }
        }
    }
}
