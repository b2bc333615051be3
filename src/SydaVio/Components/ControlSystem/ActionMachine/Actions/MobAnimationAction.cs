/*
 * Holds a mob in one named animation as a priority-1 continuous action. Starting it halts the
 * mover and fades in the state, and stopping a started one fades back to locomotion.
 */
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // A mob standing in one animation state (a scripted pose or loop) until its actions are flushed.
    public class MobAnimationAction : BaseAction
    {
        private readonly GameEntity entity;
        private readonly Animator animator;
        private readonly string animation;

        public MobAnimationAction(GameObject obj, string animation) : base(1, true, "animation")
        {
            entity = obj.GetGameEntity();
            animator = obj.GetComponent<Animator>();
            this.animation = animation;
        }

        public override void OnStartRunning()
        {
            base.OnStartRunning();
            entity.StopMover();
            animator.CrossFadeIfExist(animation, 0.1f);
        }

        public override void OnStopRunning()
        {
            base.OnStopRunning();
            if (IsStarted())
            {
                // Root-motion animators go back to "Move", others to "Idle".
                animator.CrossFadeIfExist(animator.applyRootMotion ? "Move" : "Idle", 0.1f);
            }
        }

        public override bool Update()
        {
            // Always false, so the action only leaves the machine when flushed or removed.
            return false;
        }
    }
}
