/*
 * Turns the entity in place toward the stored target on the horizontal plane. The node succeeds
 * once the remaining angle is under 25 degrees. When the Animator has a "turn" parameter, it feeds
 * a smoothed turn value to the animator and also rotates the transform by it. Otherwise it hands
 * the target position to the mover's rotation.
 */
using SydaVio.BTrees;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_TurnToTarget : BTNode
    {
        private Animator animator;
        private IMover mover;
        /// <summary>
        /// Smoothed turn value, roughly from -1 to 1. Reset to 0 on each READY visit, so every turn
        /// starts from rest.
        /// </summary>
        private float turnAmount = 0;

        public AIRM_TurnToTarget(GameEntity entity) : base(entity)
        {
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<IMover>();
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

            switch (status)
            {
                case BTStatus.NODE_READY:
                    turnAmount = 0;
                    status = BTStatus.NODE_RUNNING;
                    break;

                case BTStatus.NODE_RUNNING:

                    TurnTo(target);

                    var targetDir = target.cachedTransform.position - entity.cachedTransform.position;

                    // Height is dropped so a target above or below the entity does not count
                    // toward the angle.
                    targetDir.y = 0;

                    targetDir.Normalize();


                    // Signed angle: Vector3.Angle gives 0 to 180, and the cross-product sign picks
                    // the side. A target 90 degrees to the right gives -90.
                    var angle = Vector3.Angle(entity.cachedTransform.forward, targetDir) *
                                -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, targetDir).y);

                    // Checked after TurnTo, so the test sees this frame's rotation.
                    if (Mathf.Abs(angle) < 25)
                        status = BTStatus.NODE_SUCCESS;

                    break;
            }
        }

        private void TurnTo(GameEntity target)
        {
            var targetDir = target.cachedTransform.position - entity.cachedTransform.position;

            targetDir.y = 0;

            targetDir.Normalize();


            var angle = Vector3.Angle(entity.cachedTransform.forward, targetDir) *
                        -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, targetDir).y);

            // Two nested Lerps pull turnAmount toward angle/90, clamped to -1..1. At 60 fps
            // (factor 0.25), a target to the right gives _t = -0.25, then turnAmount = -0.0625.
            float _t = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90, -1, 1), Time.deltaTime * 15);

            turnAmount = Mathf.Lerp(turnAmount, _t,
                Time.deltaTime * 15);



            // Entities without the "turn" parameter rotate only through the mover.
            if (entity.IsAnimatorParameterExists("turn"))
            {
                animator.SetFloat("turn", turnAmount);
                ApplyExtraTurnRotation();
            }
            else
            {
                mover.SetRotateTarget(target.cachedTransform.position);
            }
        }

        void ApplyExtraTurnRotation()
        {
            // Turns at turnAmount × 360 degrees per second. A turnAmount of -0.0625 at 60 fps adds
            // 0.375 degrees toward the right this frame.
            entity.cachedTransform.Rotate(0, -turnAmount * 360 * Time.deltaTime, 0);
        }
    }
}
