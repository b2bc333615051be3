/*
 * Runs the load-game window: a slot list on the left, a description of the chosen slot on the
 * right, and context buttons to load or go back. Setup fills the list and OnSelectSlot updates the
 * description. Load tears down any running game, loads the "game" scene and then builds a new
 * GameController for the chosen world. While shown, the window holds the "loadwindow" input frame
 * and fades in from transparent.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using SydaVio.Profile;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.IngameMenu;

namespace SydaVio.UI.UISystem.LoadWindow
{
	public class UILoadWindow : UIWindow
	{
		public const string inputlayer = "loadwindow";

		private CanvasGroup group;

		public void Awake()
		{
			base.Awake();
			this.group = base.GetComponent<CanvasGroup>();
			UIContextButtonPanel controlAs = this.CreateControl<UIContextButtonPanel>("right/content-buttons-panel/content-buttons");
			UILoadList uILoadList = this.CreateControl<UILoadList>("left/scroll-content/container");
			UILoadSlotDescription uILoadSlotDescription = this.CreateControl<UILoadSlotDescription>("right");
		}

		public void Update()
		{
            // Gamepad presses mirror the two context buttons: the bottom button loads and the
            // right button closes.
            if (InputService.instance.IsGamepad())
            {
                if (InputService.instance.BottomButtonWasPressed(inputlayer))
                {
                    Load();
                }
                if (InputService.instance.RightButtonWasPressed(inputlayer))
                {
                    Close();
                }
            }
			if (this.group.alpha < 1f)
			{
				// Fades in at two alpha units per second, so a full fade from 0 takes half a
				// second.
				this.group.alpha += Time.deltaTime*2f;
				if (this.group.alpha > 1f)
				{
					this.group.alpha = 1f;
				}
			}
		}

		public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
		{
			this.GetControl<UIContextButtonPanel>().SetupButtons(buttons, labels, callbacks);
		}

		public void Load()
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
            // The running game is unloaded and the music event posted only when a GameController
            // exists.
            if (GameController.instance != null)
            {
                GameController.instance.FullUnload();
                AudioHelper.PostEvent("Play_Music");
            }

			UserProfile.sSlotData slotData = this.GetControl<UILoadList>().GetSlot();
			// Slot data is preloaded only for indexes above zero.
			if (slotData.slotIndex > 0) {
				UserProfileManager.GetInstance().GetCurrentProfile().PreloadSlot(slotData.slotIndex);
			}
			// The callback is registered before LoadScene starts. It runs after the scene loads,
			// creating a fresh GameController and loading the world whose guid the captured slot
			// holds.
			Preloader.instance.SetLevelLoadedCallback(delegate {
				string worldGuid = slotData.worldGuid;
				GameObject gameObject = new GameObject("GameController");
				GameController component = gameObject.AddComponent<GameController>();
				UserProfile currentProfile = UserProfileManager.instance.GetCurrentProfile();
				WorldLoadInfo byUUID = currentProfile.GetWorldManager().GetByUUID(worldGuid);
				component.LoadWorld(currentProfile, byUUID);

			});
			AudioHelper.SetSwitch("Music", "loading");
			Preloader.instance.LoadScene("game");
			this.SetActive(false);
		}

		public void Close()
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
			this.SetActive(false);
		}

		public void Setup(UserProfile.sSlotData[] slots)
		{
			this.GetControl<UILoadList>().SetupSlots(slots);
		}

		private void UpdateContextButtons()
		{
			// Each button id pairs by position with a label and a callback: the first loads and
			// the second closes.
			this.SetupContextButtons(new string[]
			{
				"3",
				"2"
			}, new string[]
			{
				"_MENU_LOAD_GAME",
				"_MENU_BACK_TO_MENU"
			}, new UIContextButtonPanel.ContextButtonDelegate[]
			{
				new UIContextButtonPanel.ContextButtonDelegate(this.Load),
				new UIContextButtonPanel.ContextButtonDelegate(this.Close)
			});
		}

		public void OnSelectSlot(UserProfile.sSlotData slotData)
		{
			this.GetControl<UILoadSlotDescription>().Setup(slotData);
		}

		public override void SetActive(bool flag)
		{
			base.SetActive(flag);
			// The frame is pushed only when absent and removed on hide, so repeated activation
			// does not stack input frames.
			if (!InputService.instance.ContainsFrame(inputlayer) & flag)
			{
				InputService.instance.PushFrame(inputlayer);
			}
			if (!flag)
			{
				InputService.instance.RemoveFrame(inputlayer);
			}
			if (flag)
			{
				// Alpha starts at 0 so that Update fades the window in on every opening.
				this.group.alpha = 0f;
				this.UpdateContextButtons();
			}
			this.group.interactable = flag;
			this.group.blocksRaycasts = flag;
		}
	}
}
