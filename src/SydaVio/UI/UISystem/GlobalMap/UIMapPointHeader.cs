/*
 * Header label that slides open and shut beside a map point by animating its width between 0 and
 * 400 units. Toggle only sets the direction; Update moves a 0-to-1 fraction toward the matching
 * end each frame, and SetMaskWidth turns that fraction into sizeDelta.x.
 */
using UnityEngine;
using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.GlobalMap
{
    public class UIMapPointHeader : UIControl
    {
        public const float c_min_width = 0f;
        public const float c_max_width = 400f;
        public const float c_animate_speed = 5f;

        private float currentWidth = 0f;
        private RectTransform rectTransform;
        private Text textField;
        private Text textFieldDescription;
        /// <summary>
        /// Starts as hiding, so a fresh header stays collapsed until Toggle(true).
        /// </summary>
        private eActionType currentAction = eActionType.HIDING;
        private enum eActionType {
            EXPANDING,
            HIDING
        };

        public override void
            Awake() {
            base.Awake();
            rectTransform = GetComponent<RectTransform>();
            textField = transform.FindChild("content/header").GetComponent<Text>();
            textFieldDescription = transform.FindChild("content/description").GetComponent<Text>();
            SetMaskWidth(0f);
            SetText("");
            SetTextDescription("");
        }

        /// <summary>
        /// Reports the requested direction, so it is already true while the header is still
        /// widening.
        /// </summary>
        public bool
            IsOpened() {
            return currentAction == eActionType.EXPANDING;
        }

        /// <summary>
        /// Clamped to 0..1, then width = amount * 400 + 0; for example 0.25 gives 100.
        /// </summary>
        public void
            SetMaskWidth(float amount) {
            amount = Mathf.Clamp01(amount);
            Vector2 size = rectTransform.sizeDelta;
            size.x = amount * c_max_width + c_min_width;
            rectTransform.sizeDelta = size;
            currentWidth = amount;
        }

        public void
            SetText(string text) {
            textField.text = text;
        }

        public void
            SetTextDescription(string text) {
            textFieldDescription.text = text;
        }

        /// <summary>
        /// Each added line ends with a newline, so the text keeps a trailing line break.
        /// </summary>
        public void AddDescriptionLine(string line) {
            textFieldDescription.text += line + "\n";
        }

        /// <summary>
        /// At speed 5 a full open or close takes about 0.2 seconds; the clamp in SetMaskWidth stops
        /// any overshoot past 0 or 1.
        /// </summary>
        public void
            Update() {
            if (currentAction == eActionType.HIDING && currentWidth > 0f) {
                SetMaskWidth(currentWidth -  Time.deltaTime * c_animate_speed);
            }
            else if (currentAction == eActionType.EXPANDING && currentWidth < 1f) {
                SetMaskWidth(currentWidth + Time.deltaTime * c_animate_speed);
            }
        }

        public void
            Toggle(bool flag) {
            if (!flag) {
                currentAction = eActionType.HIDING;
            }
            else {
                currentAction = eActionType.EXPANDING;
                // Restarting from zero makes every open replay the full slide, even if the header
                // was already partly or fully open.
                currentWidth = 0f;
            }
        }
    }
}
