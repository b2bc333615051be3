/*
 * Modal popup for a global map world: it shows a name, description and crystal price with OK and
 * Cancel buttons and reports the choice through callbacks passed to Show. While open it holds an
 * input frame named by inputlayer, pushed in SetActive(true) and removed in SetActive(false), and
 * Update reads gamepad, mouse and keyboard input through that layer. The CanvasGroup's
 * interactable flag also gates that polling. Awake must run before Show, since it finds the child
 * objects, builds the text controls and wires the button clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SydaVio.UI.UISystem.Base;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.UI.UISystem.GlobalMap
{
    internal class UIGlobalMapPopup : UIWindow
    {
        public
            const string inputlayer = "globalmappopup";

        /// <summary>
        /// Set by the first accepted OK so onOk runs at most once per Show.
        /// </summary>
        private
            bool isOkPressed = false;
        private
            Action onOk;
        private Action onCancel;
        private Image okImage;
        private Image cancelImage;
        private Button okButton;
        private Button cancelButton;
        private CanvasGroup group;
        private bool isOkAvailable;

        public void Awake() {
            base.Awake();

            // Text controls are created under child paths that Show later looks up by the same
            // strings, so the two sets of paths must stay in step.
            UITextControl
                uiHeaderTextControl = (UITextControl)this.CreateControl(typeof (UITextControl), "header/text");
            UITextControl
                uiDescriptionTextControl = (UITextControl)this.CreateControl(typeof (UITextControl), "body/description");
            UITextControl 
                uiPriceTextControl = (UITextControl)this.CreateControl(typeof (UITextControl), "body/price/price_text");
            // The price icon is the inventory icon of a single crystal item.
            transform.FindChild("body/price/icon").GetComponent<Image>().sprite = new Item("crystal", 1, null).GetItemIconForInventory();
            transform.FindChild("body/price/price_header").GetComponent<Text>().text = T._("_GLOBAL_MAP_POPUP_PRICE_HEADER");
            transform.FindChild("down/OK/Text").GetComponent<Text>().text = T._("_GLOBAL_MAP_POPUP_OK");
            transform.FindChild("down/CANCEL/Text").GetComponent<Text>().text = T._("_GLOBAL_MAP_POPUP_CANCEL");
            okImage = transform.FindChild("down/OK/Image").GetComponent<Image>();
            cancelImage = transform.FindChild("down/CANCEL/Image").GetComponent<Image>();
            group = base.GetComponent<CanvasGroup>();
            okButton = transform.FindChild("down/OK").GetComponent<Button>();
            cancelButton = transform.FindChild("down/CANCEL").GetComponent<Button>();
            okButton.onClick.AddListener(new UnityEngine.Events.UnityAction(Ok));
            cancelButton.onClick.AddListener(new UnityEngine.Events.UnityAction(Cancel));

        }

        public void Show(
            string worldName,
            string description,
            string price,
            Action onOk,
            Action onCancel,
            bool isOkAvailable) {
            // Button glyphs appear only when a gamepad is in use, matching the gamepad shortcuts
            // handled in Update.
            okImage.enabled =  GameController.instance.inputService.IsGamepad();
            cancelImage.enabled = GameController.instance.inputService.IsGamepad();
            okImage.sprite =  GameController.instance.inputService.GetActiveButtonImage("3");
            cancelImage.sprite =  GameController.instance.inputService.GetActiveButtonImage("2");
            this.onOk = onOk;
            this.onCancel = onCancel;
            this.isOkAvailable = isOkAvailable;
            // An unavailable OK is both made non-interactable and hidden; the stored flag also
            // guards the gamepad path and Ok().
            okButton.interactable = isOkAvailable;
            okButton.gameObject.SetActive(isOkAvailable);
            ((UITextControl) GetControlByName("header/text")).SetText(worldName);
            ((UITextControl) GetControlByName("body/price/price_text")).SetText(price);
            ((UITextControl) GetControlByName("body/description")).SetText(description);
            SetActive(true);
            AudioHelper.PostEvent("Play_Map");
            // Reset after activation so the new Show accepts OK again.
            isOkPressed = false;
        }

        public void Update() {
            // Polling stops once SetActive(false) clears interactable, so a closed popup ignores
            // input even while its object stays enabled.
            if (base.isActiveAndEnabled && group.interactable) {
                if ( GameController.instance.inputService.IsGamepad())
                {
                    if ( GameController.instance.inputService.BottomButtonWasPressed(inputlayer) && isOkAvailable)
                        Ok();
                    if ( GameController.instance.inputService.RightButtonWasPressed(inputlayer))
                        Cancel();
                }
                else
                {
                    // A mouse click counts as cancel only when it lands outside this control.
                    if ( GameController.instance.inputService.GetMouseButtonDown(0, inputlayer, false) && IsCursorOutOfControl())
                        Cancel();
                    if ( GameController.instance.inputService.GetKeyDown(KeyCode.Escape, inputlayer))
                        Cancel();
                }
            }
        }

        /// <summary>
        /// Ok does not hide the popup itself; it only runs onOk once.
        /// </summary>
        public void
            Ok() {
            if (isOkAvailable && onOk != null && !isOkPressed) {
                isOkPressed = true;
                onOk();
            }
        }

        /// <summary>
        /// Cancel runs onCancel first when one was given, then hides the popup in every case.
        /// </summary>
        public void Cancel() {
            if (onCancel != null)
                onCancel();
            SetActive(false);
        }

        public override void SetActive(bool flag) {
            base.SetActive(flag);
            // The frame is pushed only if not already present, so repeated SetActive(true) calls
            // add no duplicate frames.
            if (!GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
                GameController.instance.inputService.PushFrame(inputlayer);
            if (!flag) {
                GameController.instance.inputService.RemoveFrame(inputlayer);
                group.blocksRaycasts = false;
                group.interactable = false;
            }
            if (flag) {
                group.blocksRaycasts = true;
                group.interactable = true;
            }
        }
    }
}
