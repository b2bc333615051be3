/*
 * Plays "WakeUp" as an exclusive priority-101 action, so pushing it flushes the priority-100 death
 * action and everything else. It ends after one full play of the state.
 */
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // The respawned hero gets up: replaces the death action and ends with the "WakeUp" animation.
    public class PlayerActionWakeup : BaseAction
    {
        private const string State = "WakeUp";

        private readonly CharacterEntity character;
        private readonly Animator animator;
        private bool isAnimationStarted;

        public PlayerActionWakeup(CharacterEntity character) : base(101, false, "wakeup")
        {
            this.character = character;
            animator = character.GetComponent<Animator>();
            exclusive = true;
        }

        public override void OnStartRunning()
        {
            base.OnStartRunning();
            character.StopMover();
            isAnimationStarted = false;
            animator.CrossFadeIfExist(State, 0f);
        }

        public override bool Update()
        {
            // Without a "WakeUp" state on layer 0 the action ends at once.
            if (!animator.HasState(0, Animator.StringToHash(State)))
            {
                return true;
            }
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            isAnimationStarted |= info.IsName(State);
            // Finishes once the state has been entered and then either left or has reached
            // normalizedTime 1.
            return isAnimationStarted && (!info.IsName(State) || info.normalizedTime >= 1f);
        }
    }
}
