/*
 * Shows one tutorial text as a paused, blurred overlay and closes it on the first button press
 * after a short delay. Show stores an optional callback, restarts the 0.5-second delay and opens
 * the window. On opening, SetActive takes an input frame, pauses the game, starts the fade from
 * alpha 0 and sets the camera's blur animation; on closing, it undoes the frame, the pause and the
 * animation.
 */
using InControl;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.Base;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.TutorialHelpers {
    public class UITutorialHelpersWindow : UIWindow {
        float inputTimeout = 0.5f;
        Action callback;

        public const string inputlayer = "tutorialhelper";

        CanvasGroup group;

        Text text;

        public override void Awake() {
            base.Awake();
            group = GetComponent<CanvasGroup>();
            text = transform.FindChild("container/text").GetComponent<Text>();
        }

        public void Update() {
            // No button is read until the delay runs out, so only a press made at least 0.5
            // seconds after Show closes the window.
            if (inputTimeout > 0) {
                inputTimeout -= Time.deltaTime;
            }
            else if (InputManager.ActiveDevice.AnyButton.WasPressed) {
                SetActive(false);
                // The callback is cleared after it runs, so it fires at most once per Show.
                if (callback != null) {
                    callback();
                    callback = null;
                }
            }

            if (group.alpha < 1) {
                // Fades in at 2 alpha per second, which reaches full opacity 0.5 seconds after
                // opening.
                group.alpha += Time.deltaTime * 2.0f;
                if (group.alpha > 1) {
                    group.alpha = 1;
                }
            }                
        }

        public void Show(string key, Action callback = null) {
            this.callback = callback;
            
            inputTimeout = 0.5f;

            SetActive(true);
            text.text = T._(key);
        }

        public override void SetActive(bool flag) {            
            base.SetActive(flag);

            if (!GameController.instance.inputService.ContainsFrame(inputlayer) && flag) {
                GameController.instance.inputService.PushFrame(inputlayer);
            }

            if (!flag) {
                GameController.instance.inputService.RemoveFrame(inputlayer);
            }

            GameController.Pause(flag);
            if (flag) {
                group.alpha = 0.0f;

                if (CameraEntity.current != null) {
                    CameraEntity.current.SetAnimation(new CameraBlurAnimation());
                }
            }
            else {
                if (CameraEntity.current != null) {
                    CameraEntity.current.ReturnAnimation();                    
                }
            }

            // A closed window neither takes clicks nor blocks raycasts to what lies beneath it.
            group.interactable = flag;
            group.blocksRaycasts = flag;            
        }
    }
}
