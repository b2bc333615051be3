/*
 * Steps through this object's children as tutorial pages, one active at a time. After a page
 * change, input is ignored until a half-second countdown ends. Then any button press on the active
 * InControl device moves to the next page, or closes the main window on the last page.
 */
using UnityEngine;

using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Entities.Camera.CameraAnimations;

using InControl;
using SydaVio.Entities.Camera;

namespace SydaVio.UI.UISystem.TutorialStates
{
	public class UITutorialController : UIControl 
	{

		Transform[] states;

		int currentState = 0;

		/// <summary>
		/// Reset on every page change so a press left over from the previous page can't skip the
		/// new one.
		/// </summary>
		float controlTimeout = 0.5f;
		float controlTimeoutMax = 0.5f;

		public override void Awake ()
		{
			base.Awake ();

			states = new Transform[transform.childCount];

			for (int i = 0; i < states.Length; i++) {
				states[i] = transform.GetChild(i);
			}

			SelectState( 0 );

		}

		/// <summary>
		/// Activates only the child at idx; an index out of range hides every page.
		/// </summary>
		public void SelectState(int idx)
		{
			for (int i = 0; i < states.Length; i++) {
				states[i].gameObject.SetActive( (i == idx) );
			}

			controlTimeout = controlTimeoutMax;

			currentState = idx;
		}

		public void Update()
		{
			if (controlTimeout > 0) {
				controlTimeout -= Time.deltaTime;
			} else {
				if (InputManager.ActiveDevice.AnyButton.WasPressed) {

					if (currentState == states.Length - 1) {
						mainWindow.SetActive(false);
					} else {
						SelectState(currentState + 1);
					}
					
				}
			}
		}
	}

}
