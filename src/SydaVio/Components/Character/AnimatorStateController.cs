using UnityEngine;

namespace SydaVio.Components.Character
{
    // Sets the speed multipliers of animator states (float parameters); a scale of 0 or less leaves the state at 1.
    public class AnimatorStateController : BaseComponent
    {
        private Animator animator;

        public override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
        }

        public void SetAnimatorStateSpeed(string parameter, float scale)
        {
            // Does nothing without an Animator on this object or when the entity reports no such
            // parameter.
            if (animator != null && Entity.IsAnimatorParameterExists(parameter))
            {
                // For example, a scale of 0 or -2 sets 1, and 1.5 sets 1.5.
                animator.SetFloat(parameter, scale > 0f ? scale : 1f);
            }
        }
    }
}
