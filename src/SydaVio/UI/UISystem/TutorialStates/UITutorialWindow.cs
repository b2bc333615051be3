/*
 * Tutorial window. Awake creates the tutorial controller on the "container" child. Showing the
 * window pushes its input frame, passes the flag to GameController.Pause, starts a camera blur and
 * fades in from alpha 0. Hiding it removes the frame and restores the camera animation.
 */
using UnityEngine;

using SydaVio.UI.UISystem.Base;

using SydaVio.Core;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Entities.Camera;

namespace SydaVio.UI.UISystem.TutorialStates
{
	class UITutorialWindow : UIWindow
	{

		public const string inputlayer = "tutorialwindow";

		CanvasGroup group;
		UnityEngine.UI.Text text;

		public void Awake()
		{
			base.Awake ();

			UITutorialController control = (UITutorialController)CreateControl (typeof(UITutorialController), "container");

			group = GetComponent<CanvasGroup> ();
		}

		public void Update()
		{
			if (group.alpha < 1f) {
				// Alpha grows by 2 per second, so a fade from 0 takes half a second, capped at 1.
				group.alpha += Time.deltaTime * 2f;

				if (group.alpha > 1f) {
					group.alpha = 1f;
				}
			}
		}

		public override void SetActive (bool flag)
		{
			base.SetActive (flag);

			// Pushes the frame only if it isn't already there, so repeated SetActive(true) calls
			// don't stack frames.
			if ( GameController.instance.inputService.ContainsFrame( inputlayer ) == false && flag == true ) {
				GameController.instance.inputService.PushFrame (inputlayer);	
			}

			if (flag == false) {
				GameController.instance.inputService.RemoveFrame (inputlayer);	
			}




			GameController.Pause(flag);
			
			if (flag == true) {

				group.alpha = 0.0f;

				if (CameraEntity.current != null) {
					CameraEntity.current.SetAnimation (new CameraBlurAnimation ());	
				}
				
			} else {
				if (CameraEntity.current != null) {
					CameraEntity.current.ReturnAnimation ();
				}				
			}

			// While hidden, the group neither takes input nor blocks raycasts.
			group.interactable = flag;
			group.blocksRaycasts = flag;
		}

	}

}
