/*
 * Builds popup entries from a script stored in an item's config. Each time the menu opens, the
 * script is deserialized and given a storage context keyed by the item's guid plus the script
 * text. It is then run in the GETPOPUP state to obtain parallel arrays of action ids and display
 * names. Clicking an entry re-runs the same script machine in the GADGETACTION state and then
 * removes one item from the slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using SydaVio.Entities.Player;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine.SceneManagement;

using Item = SydaVio.Extensions.Components.Inventory.Item;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using GoliathScriptMachine;

namespace SydaVio.Entities.Gadgets
{
	public class GDSGadget : IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public GDSGadget(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			var scrText = ConfigDatabase.instance.GetSection("items", name).GetString("script", "");
			var sm = ScriptMachine.DeserializeLocal(scrText);

			// The context key joins the item instance's guid with the script text, so each copy of
			// the item keeps its own script state.
			sm.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(slot.GetItem().data["guid"] + scrText));

			sm.SetMeta("STATE", "GETPOPUP");
			sm.Execute();

			// names is indexed with the same counter as actions, so the script must return at
			// least as many names as actions.
			var actions = sm.GetMeta("actions") as string[];
			var names = sm.GetMeta("names") as string[];

			for (var i = 0; i < actions.Length; ++i)
			{
				var ci = i;

				// Every entry is inserted at position 0, so the order ends up reversed: actions a
				// then b show b above a.
				actionList.Insert(0, new UIDelegatePopupAction(names[ci], () =>
				{
					sm.SetMeta("STATE", "GADGETACTION");
					sm.SetMeta("GADGETACTION", actions[ci]);
					sm.Execute();

					// One item is removed from the clicked slot after the script action runs.
					GameController.Service<InventoryService>()
						.RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
				}));
			}
		}
	}
}
