/*
 * Shows this UI object only while the input service reports a gamepad, rechecking on each
 * INPUT_DEVICE_CHANGED event; Disable hides it and stops those rechecks until Enable.
 */
using System;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.UI.UISystem.Base
{
	public class UIGamepadHelper : UIControl
	{
		private Boolean isEnabled = true;

		public override void Awake()
		{
			base.Awake();

			CheckGamepad();

			GlobalEvents.AttachToEvent("INPUT_DEVICE_CHANGED", (s, objects) =>
			{
				CheckGamepad();
			});
			
		}

		public void CheckGamepad()
		{
			// While disabled, device changes are ignored.
			if (isEnabled)
			{
				gameObject.SetActive(GameController.instance.inputService.IsGamepad());
			}
		}

		public void Enable()
		{
			isEnabled = true;

			gameObject.SetActive(GameController.instance.inputService.IsGamepad());
		}

		public void Disable()
		{
			isEnabled = false;

			gameObject.SetActive(false);
		}
	}
}
