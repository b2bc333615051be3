/*
 * Tutorial steps built from XML, each bound to the child transform named by the node's transform
 * attribute. A caller enables each step, updates it every frame and checks whether it is complete.
 * A card finishes only when isComplete is set and completeDelay then fires in Update, which adds a
 * pause before IsComplete returns true. The subclasses show pulsing text that depends on the input
 * device, and complete on a time delay, on player movement, or on a click or key press while the
 * game is paused.
 */
using SydaVio.Extensions;
using SydaVio.Helpers;
using System.Xml;
using UnityEngine;
using SydaVio.Core;
using UnityEngine.UI;
using InControl;

namespace SydaVio.UI.UISystem.TutorialHelpers
{
    public class TutorialNarrativeCard
    {
        protected Transform transform;
        public bool isComplete = false;
        public bool isTimerComplete = false;

        public Timer completeDelay = new Timer(1, 1);

        public TutorialNarrativeCard(Transform parentTransform, XmlNode node)
        {
            transform = parentTransform.FindChild(node.GetStringAttribute("transform", ""));
        }

        public virtual void Enable()
        {
            transform.gameObject.SetActive(true);
        }

        public virtual void Disable()
        {
            transform.gameObject.SetActive(false);
        }

        public virtual void Update()
        {
            if (isComplete)
            {
                // The delay is ticked only after isComplete is set, so it is measured from
                // completion.
                if (completeDelay.Tick())
                {
                    isTimerComplete = true;
                }
            }
        }

        public virtual void CheckEvent(string evName)
        {

        }

        public virtual bool IsComplete()
        {
            return isComplete && isTimerComplete;
        }
    }

    public class TutorialNarrativeCardText : TutorialNarrativeCard
    {
        string kb_text;
        string gp_text;

        Text text;

        public TutorialNarrativeCardText(Transform parentTransform, XmlNode node)
            : base(parentTransform, node)
        {
            kb_text = node.SelectSingleNode("kb_text").GetStringAttribute("value", "");
            gp_text = node.SelectSingleNode("gp_text").GetStringAttribute("value", "");
        }

        public override void Enable()
        {
            base.Enable();
            text = transform.GetComponentInChildren<Text>();

            // Gamepad players see gp_text and everyone else sees kb_text, each passed through
            // translation.
            text.text = GameController.instance.inputService.IsGamepad() ? T._(gp_text) : T._(kb_text);
        }

        float alphaTimeout = 0;

        /// <summary>
        /// Enable must run before this, since Enable assigns text.
        /// </summary>
        public override void Update()
        {
            alphaTimeout += Time.deltaTime;

            // Alpha pulses between 0.5 and 1: sin ranges from -1 to 1, so (sin+1)/2 runs from 0 to
            // 1, which is halved and raised by 0.5. With the factor of 2, one cycle takes about
            // 3.14 s.
            text.color = new Color(1, 1, 1, ((Mathf.Sin(alphaTimeout * 2) + 1) / 2) * 0.5f + 0.5f);
            base.Update();
        }
    }

    public class TutorialNarrativeCardTextLong : TutorialNarrativeCardText
    {
        public TutorialNarrativeCardTextLong(Transform parentTransform, XmlNode node)
            : base(parentTransform, node)
        {
            // This card marks itself complete when enabled, so its time on screen depends only on
            // this delay.
            completeDelay = new Timer(6, 1);
        }

        public override void Enable()
        {
            base.Enable();
            isComplete = true;
        }
    }

    public class TutorialUntilMove : TutorialNarrativeCardText
    {
        public TutorialUntilMove(Transform parentTransform, XmlNode node)
            : base(parentTransform, node)
        {
        }

        public override void Update()
        {
            base.Update();
            // Completes on the first frame the current character is moving. The base completion
            // delay still applies afterwards.
            if (!isComplete)
            {
                if (GameController.instance.playerEntity.GetCurrentCharacter().playerController.IsMoving())
                {
                    isComplete = true;
                }
            }
        }
    }

    public class TutorialFullScreen : TutorialNarrativeCardText
    {
        /// <summary>
        /// Input is ignored for the first half second so that the press that opened the card does
        /// not close it immediately.
        /// </summary>
        private float bufferTimeout = 0.5f;

        public TutorialFullScreen(Transform parentTransform, XmlNode node)
            : base(parentTransform, node)
        {
            // Presetting the timer flag makes IsComplete true on the same frame that input sets
            // isComplete, with no delay.
            isTimerComplete = true;
        }

        public override void Enable()
        {
            base.Enable();
            // Pausing here and resuming in Disable means every Enable needs a matching Disable to
            // unpause the game.
            GameController.Pause(true);
        }

        public override void Disable()
        {
            base.Disable();
            GameController.Pause(false);
        }

        public override void Update()
        {
            base.Update();
            bufferTimeout -= Time.deltaTime;

            if (bufferTimeout < 0)
            {
                if (Input.GetMouseButtonDown(0) || InputManager.AnyKeyIsPressed || GameController.instance.inputService.WasAnyGamepadButtonPressed())
                {
                    isComplete = true;
                }
            }
        }
    }
}
