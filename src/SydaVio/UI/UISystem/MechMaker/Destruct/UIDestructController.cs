/*
 * Runs a mech-deconstruction panel. A selector event or a direct call picks one of the player's
 * active mechs. That mech is passed to the info and price controls and rebuilt as a preview doll
 * under the doll control's anchor. The doll is one owned GameObject, destroyed before each
 * rebuild, on tab deactivation, on hiding and after deconstructing. Context buttons depend on
 * whether any mech remains and whether the price control reports availability, and Deconstruct
 * removes the selected mech and then closes the window.
 */
namespace SydaVio.UI.UISystem.MechMaker.Destruct
{
	using SydaVio.Components.Character;
	using SydaVio.Core;
	using SydaVio.Entities.Player;
	using SydaVio.Extensions;
	using SydaVio.UI.UISystem.Base;
	using SydaVio.UI.UISystem.HeroWindow;
	using UnityEngine;

	public class UIDestructController : UIControl
	{
		private CharacterEntity selectedEntity;
		private GameObject DollMech;

		private Transform closedTransform;
		
		public override void Awake()
		{
			base.Awake();

			this.closedTransform = base.transform.FindChild("closed");

			// The event's first argument is unboxed as an int slot index, and SelectMech(int)
			// ignores indexes outside the active slot array.
			GlobalEvents.AttachToEvent("EVENT_DESTRUCT_MECH_SELECTOR_CHANGED", (s, objects) =>
			{
				SelectMech((int)objects[0]);
			});
		}

		public void SelectMech(int idx)
		{
			CharacterEntity[] entities = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveMechSlots();

			// With 3 active slots, idx 0 to 2 select a mech, while -1 or 3 leave the current
			// selection unchanged.
			if(idx > -1 && idx < entities.Length)
			{
				SelectMech(entities[idx]);
			}
		}

		public void SelectMech(CharacterEntity entity)
		{
			selectedEntity = entity;

			GetControl<UIDestructMechInfo>().SetMech(entity);
			GetControl<UIDestructPrice>().SetMech(entity);

			MechMakerComponent comp = entity.GetComponent<MechMakerComponent>();

			// Destroying the previous doll first keeps at most one preview instance alive.
			if(DollMech != null)
				GameObject.Destroy(DollMech);

			// The entity's mech type is looked up in the doll control's type-to-name map to create
			// an empty mech of that kind, which is then placed at the doll anchor with zero local
			// offset and rotation.
			DollMech = GameController.instance.playerEntity.GetComponent<PlayerManager>()
				.CreateEmptyMech(GetControl<MechMakerDollControl>().type_toMechName[entity.GetMechType()], true);
			DollMech.transform.parent = GetControl<MechMakerDollControl>().DollPosition;
			DollMech.transform.localPosition = Vector3.zero;
			DollMech.transform.localRotation = Quaternion.identity;

			// The empty mech is dressed with the head, body, hands and legs held by the entity's
			// MechMakerComponent.
			DollMech.SetHead(comp.GetHead());
			DollMech.SetBody(comp.GetBody());
			DollMech.SetHands(comp.GetHands());
			DollMech.SetLegs(comp.GetLegs());

			UpdateContextButtons();
		}

		public void OnDeactivateTab()
		{
			if(DollMech != null)
				GameObject.Destroy(DollMech);
		}

		private void UpdateContextButtons()
		{
			bool enable = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveMechSlots().Length > 0;

			// With no active mechs only Close is offered, and Deconstruct appears only when mechs
			// exist and the price control reports it available.
			if(!enable)
				this.SetupContextButtons(new string[] { "2"}, new string[] { "_MENU_CLOSE" }, new UIContextButtonPanel.ContextButtonDelegate[] { Close });
			else
			{
				if(this.GetControl<UIDestructPrice>().IsAvailable())
					this.SetupContextButtons(new string[] { "4", "2" }, new string[] { "_MENU_DECONSTRUCT_ACTION", "_MENU_CLOSE" }, new UIContextButtonPanel.ContextButtonDelegate[] { Deconstruct, Close });
				else
					this.SetupContextButtons(new string[] { "2" }, new string[] { "_MENU_CLOSE" }, new UIContextButtonPanel.ContextButtonDelegate[] { Close });
			}
		}

		public void Update()
		{
			// This gamepad shortcut applies the same selection and availability checks as the
			// Deconstruct button.
			if(GameController.instance.inputService.IsGamepad() && GameController.instance.inputService.LeftButtonWasPressed(MechMakerWindow.inputlayer))
				if(selectedEntity != null)
					if(GetControl<UIDestructPrice>().IsAvailable())
						Deconstruct();
		}

		public void Deconstruct()
		{
			if(selectedEntity != null)
			{
				// The price control is updated before the entity is deselected, dropped and
				// removed from the player manager.
				GetControl<UIDestructPrice>().Increase();
				AudioHelper.PostEvent("Play_Mechmaker_Deconstruct");

				selectedEntity.OnDeselectCharacter();
				selectedEntity.DropMechDeath();
				GameController.instance.playerEntity.GetComponent<PlayerManager>().Remove(selectedEntity);
			}

			if(DollMech != null)
				GameObject.Destroy(DollMech);

			// If mechs remain, the selector is refreshed with -1, and otherwise the "closed"
			// overlay is shown.
			if(GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveMechSlots().Length > 0)
			{
				selectedEntity = null;
				this.GetControl<UIDestructSelector>().UpdateSlots(-1);
			}
			else
				this.closedTransform.gameObject.SetActive(true);

			UpdateContextButtons();

			selectedEntity = null;

			Close();
		}

		public void Close()
		{
			mainWindow.SetActive(false);
		}

		public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
		{
			var contextPanel = this.GetControl<SydaVio.UI.UISystem.HeroWindow.UIContextButtonPanel>("content-buttons");
			if(contextPanel != null)
				contextPanel.SetupButtons(buttons, labels, callbacks);
		}

		public override void SetActive(bool flag)
		{
			base.SetActive(flag);

			bool enable = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveMechSlots().Length > 0;

			// The "closed" child is shown exactly when the player has no active mechs, whether the
			// panel is being shown or hidden.
			this.closedTransform.gameObject.SetActive(!enable);

			if(!flag)
				if(DollMech != null)
					GameObject.Destroy(DollMech);

			if(flag)
				this.UpdateContextButtons();
		}
	}
}
