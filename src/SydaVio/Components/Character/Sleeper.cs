/*
 * Keeps a sleep flag and the animator in step. StartSleep fades into "Sleep", StopSleep fades out
 * of it, and a received hit wakes the creature gently. The flag is written on save and restored on
 * load.
 */
using UnityEngine;
using SydaVio.DamageSystem;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Character
{
    // Puts the creature to sleep ("Sleep" animator state) until it is woken by the AI or by a hit.
    public class Sleeper : BaseComponent
    {
        private bool sleeping;

        public bool IsSleeping()
        {
            return sleeping;
        }

        public void StartSleep()
        {
            sleeping = true;
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.CrossFadeIfExist("Sleep", 0.3f);
            }
        }

        public void StopSleep(bool force)
        {
            // Waking a creature that is already awake does nothing, so repeated hits don't restart
            // the wake-up animation.
            if (!sleeping) return;

            sleeping = false;
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                // A forced wake, or an animator with no "WakeUp" state on layer 0, goes to "Idle"
                // (snapping when forced); otherwise "WakeUp" plays.
                if (force || !animator.HasState(0, Animator.StringToHash("WakeUp")))
                {
                    animator.CrossFadeIfExist("Idle", force ? 0f : 0.3f);
                }
                else
                {
                    animator.CrossFadeIfExist("WakeUp", 0.3f);
                }
            }
        }

        public void OnDamageReceive(DamageBlock damageBlock)
        {
            StopSleep(false);
        }

        public override void OnReset()
        {
            base.OnReset();
            // Only the flag is cleared; the animator is left as it is.
            sleeping = false;
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetBool("isSleeping", sleeping);
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // Restoring goes through StartSleep so the "Sleep" animation plays again, not just the
            // flag set.
            if (storage.GetBool("isSleeping", false))
            {
                StartSleep();
            }
        }
    }
}
