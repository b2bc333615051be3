/*
 * Counts seconds down only while the creature is fed and marks it starving at zero. SetState
 * either restarts the countdown or empties it, and save and load carry both the state and the
 * seconds left.
 */
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Character
{
    // Hunger: a fed creature (state false) becomes starving (state true) after "starvationTimeout" seconds.
    public class StarvationComponent : BaseComponent
    {
        private bool starving;
        private float timeout;

        public bool GetState()
        {
            return starving;
        }

        public void SetState(bool state)
        {
            starving = state;
            // Feeding restarts the full countdown (60 s unless configured); a starving creature
            // holds 0.
            timeout = state ? 0f : Entity.config.GetFloat("starvationTimeout", 60f);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!starving)
            {
                timeout -= Time.deltaTime;
                if (timeout <= 0f)
                {
                    starving = true;
                }
            }
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetBool("starving", starving);
            storage.SetFloat("starvationTime", timeout);
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // SetState first supplies the default countdown, which the saved time then replaces
            // when one is stored.
            SetState(storage.GetBool("starving", false));
            timeout = storage.GetFloat("starvationTime", timeout);
        }
    }
}
