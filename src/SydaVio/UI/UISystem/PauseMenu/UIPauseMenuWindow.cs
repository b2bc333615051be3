/*
 * Shows and hides the pause menu, pausing the game and blurring the camera while the menu is open.
 * Awake adds the UIPauseController to "Container". SetActive pushes or removes the "pausewindow"
 * input layer, passes the flag to GameController.Pause, and sets or returns the camera animation.
 * Update fades the canvas group in over about half a second after each opening.
 */
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.Entities.Camera;
using UnityEngine;

using SydaVio.Entities.Camera.CameraAnimations;

namespace SydaVio.UI.UISystem.PauseMenu
{
    class UIPauseMenuWindow : UIWindow
    {
        public const string inputlayer = "pausewindow";

        private CanvasGroup group;

        public void Awake()
        {
            base.Awake();

            var controller = (UIPauseController)this.CreateControl(typeof(UIPauseController), "Container");

            group = GetComponent<CanvasGroup>();
        }

        public void Update()
        {
            if (group.alpha < 1)
            {
                group.alpha += Time.deltaTime*2;
                if(group.alpha > 1)
                    group.alpha = 1;
            }
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            // The layer is pushed only when it is not already present and is removed on hide, so
            // repeated opens do not push it twice.
            if (!GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
            {
                GameController.instance.inputService.PushFrame(inputlayer);
            }

            if (!flag)
            {
                GameController.instance.inputService.RemoveFrame(inputlayer);
            }

            GameController.Pause(flag);

            if (flag)
            {
                group.alpha = 0;


                if(CameraEntity.current != null)
                    CameraEntity.current.SetAnimation(new CameraBlurAnimation());
            }
            else
            {
                if(CameraEntity.current != null)
                    CameraEntity.current.ReturnAnimation();
            }


            group.interactable = flag;
            group.blocksRaycasts = flag;
        }
    }
}
