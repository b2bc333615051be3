/*
 * Runs the death screen's text. Each time the window activates it, the text fades in over one
 * second and then waits for any button on the active input device. Update drives the fade first
 * and reads input only once the fade has finished. A press hides the owning window, re-enables and
 * resets the current character, applies its death penalty and queues a wakeup action.
 */
using InControl;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Helpers;
using SydaVio.Profile;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.DeathWindow
{
	public class UIDeathController : UIControl
	{
        private float startTimeout = 1f;
		private float maxStartTimeout = 1f;
		private Text text;
		private bool isWaitingForButton = false;
		private CanvasGroup canvasGroup;

		public override void Awake()
		{
			base.Awake();
			text = GetComponent<Text>();
			canvasGroup = GetComponent<CanvasGroup>();
		}

		public void Update()
		{
			if (startTimeout > 0f)
			{
				startTimeout -= Time.deltaTime;
				if (startTimeout < 0f) startTimeout = 0f;
				// Alpha rises with elapsed time: 0.25 s in, 0.75 s remain, giving alpha 0.25.
				// Clamping to zero lets it reach exactly 1.
				canvasGroup.alpha = 1f - startTimeout/maxStartTimeout;
				return;
			}

			if (InputManager.ActiveDevice.AnyButton.WasPressed && isWaitingForButton) {

				// Cleared first so a single activation respawns the player only once, even if
				// buttons keep being pressed.
				isWaitingForButton = false;
				mainWindow.SendMessage("Hide");

				GameController.Service<TextOverCharacterService>().Show(GameController.instance.playerEntity, T._("_RESPAWN_TEXT_%"), 5.0f);

				CharacterEntity character = GameController.instance.playerEntity.GetCurrentCharacter();
				character.isEnabled = true;
				character.GetComponent<PlayerController>().OnReset();

				character.ProcessDeathPenalty();

				character.GetComponent<PlayerController>().actionMachine.PushAction(new PlayerActionWakeup(character));

				GameController.Service<LevelNotificationService>().Show("_RESPAWN_NOTIFY", 8.0f);
			}
		}

		public override void SetActive(bool flag)
		{
			base.SetActive(flag);
			if (flag)
			{
                startTimeout = maxStartTimeout;
				isWaitingForButton = true;
				canvasGroup.alpha = 0;
			}
		}
	}
}
