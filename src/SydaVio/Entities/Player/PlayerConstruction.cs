/*
 * Plays a one-shot construct or deconstruct animation at the player's position and hides itself
 * when the animation ends. Run picks the animation and clears the start flag, and OnUpdate then
 * watches layer 0 of the animator. It first waits for the state to leave "Empty". When the state
 * returns to "Empty", it raises EVENT_MECH_CONSTRUCTED for construction only and deactivates the
 * object through Finish.
 */
using UnityEngine;

using Random = UnityEngine.Random;
using SydaVio.UI.Inventory;
using SydaVio.Components;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Components.FX;

namespace SydaVio.Entities.Player
{
    public class PlayerConstruction : GameEntity
    {
        public const string EVENT_MECH_CONSTRUCTED = "EVENT_MECH_CONSTRUCTED";

        private bool isConstruct = false;
        private Animator animator;
        private bool isAnimationStarted = false;

        public override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
            // Added here so the Flash call in Run can find it.
            gameObject.AddComponent<HighlightMaterialsComponent>();
            SetAlwaysVisible(true);

        }

        public void Run(bool construct)
        {
            isConstruct = construct;
            if (construct)
            {
                animator.CrossFadeIfExist("Construct", 0, 0);
            }
            else
            {
                animator.CrossFadeIfExist("Deconstruct", 0, -1);
            }

            // Cleared on every run so that an object reused after Finish waits for the new
            // animation instead of finishing on its first update.
            isAnimationStarted = false;

            transform.position = GameController.instance.playerEntity.transform.position;
            transform.rotation = GameController.instance.playerEntity.transform.rotation;

            GetComponent<HighlightMaterialsComponent>().Flash(0.3f, 0.5f);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Right after Run the animator may still report "Empty", so the end check below only
            // counts once a non-Empty state has been seen.
            if (!isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
            {
                isAnimationStarted = true;
            }

            if (isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
            {
                isAnimationStarted = false;
                if (isConstruct)
                {
                    GlobalEvents.Execute(EVENT_MECH_CONSTRUCTED);
                }
                Finish();
            }
        }

        public void Finish()
        {
            gameObject.SetActive(false);
        }
    }
}
