/*
 * Reload node. On entry it stops the mover and cross-fades into "reloadAnimation", then adds frame
 * time on each running visit. After "reloadTimeout", it cross-fades into "exitAnimation" through
 * Stop and sets the timer to float.MinValue, so the exit plays only once. The node succeeds once
 * layer 0 is in a state tagged "move".
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_WeapomReloading : BTNode
    {
        Animator animator;
        float timeout;

        IMover mover;

        public AIRM_WeapomReloading(GameEntity entity) : base(entity)
        {
            animator = entity.GetComponent<Animator>();

            mover = entity.GetComponent<IMover>();
        }

        public override void Visit()
        {
            switch(status)
            {
                case BTStatus.NODE_READY:
                    timeout = 0;
                    animator.CrossFadeIfExist(GetConfigString("reloadAnimation", null), 0, 0);
                    status = BTStatus.NODE_RUNNING;
                    mover.Stop();
                break;
                case BTStatus.NODE_RUNNING:
                    timeout += Time.deltaTime;
                    if(timeout>GetConfigFloat("reloadTimeout",0))
                    {
                        Stop();
                        // Adding deltaTime to float.MinValue leaves it far below any threshold, so
                        // the exit cross-fade cannot repeat.
                        timeout = float.MinValue;
                    }
                    if(animator.GetCurrentAnimatorStateInfo(0).IsTag("move"))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    
                    break;
            }
        }
        
        
        
        public override void Stop()
        {
            animator.CrossFadeIfExist(GetConfigString("exitAnimation",null), 0.1f, 0);
        }
        
        /// <summary>
        /// Reports this node as not interruptible.
        /// </summary>
        public override bool CanInterrupt()
        {
            return false;
        }
    }
}
