/*
 * Keeps the entity standing still and plays idle animations at a fixed interval. READY stops the
 * mover and loads the interval from wanderIdleMin. Each RUNNING visit counts it down by the frame
 * time; when it reaches zero, it fires the idle animation and reloads the interval. The node never
 * leaves RUNNING by itself.
 */
using SydaVio.BTrees;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_Stay : BTNode
    {
        private IMover mover;
        private Animator animator;
        /// <summary>
        /// Seconds left until the next idle animation; a config value of zero or less means none
        /// ever plays.
        /// </summary>
        private float idleTimeout;

        public AI_Stay(GameEntity entity) : base(entity, null)
        {
            mover = entity.GetComponent<IMover>();
            animator = entity.GetComponent<Animator>();
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    mover.Stop();

                    idleTimeout = entity.config.GetInt("wanderIdleMin");
                    break;
                case BTStatus.NODE_RUNNING:
                    if (idleTimeout > 0)
                    {
                        idleTimeout -= Time.deltaTime;

                        if (idleTimeout <= 0)
                        {
                            // Each parameter is checked first, so animators without it are left
                            // untouched.
                            if (entity.IsAnimatorParameterExists("idle_type"))
                            {
                                // Random.Range with ints excludes the upper bound, so with
                                // wanderIdleTypes = 3 idle_type becomes 0, 1 or 2.
                                animator.SetFloat("idle_type",
                                    UnityEngine.Random.Range(0, entity.config.GetInt("wanderIdleTypes")));
                            }

                            if (entity.IsAnimatorParameterExists("idle"))
                            {
                                animator.SetTrigger("idle");
                            }


                            idleTimeout = entity.config.GetInt("wanderIdleMin");
                        }
                    }

                    break;
            }
        }
    }
}
