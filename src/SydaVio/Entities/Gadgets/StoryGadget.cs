/*
 * Lets an item show story text. The Read entry opens the story window with the header and content
 * from the item's config and never consumes the item. When the window closes, a script from the
 * closeScript config entry runs, if one is set. Its storage context is keyed by the item name plus
 * the script.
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
using SydaVio.UI.UISystem.StoryWindow;
using UnityEngine.SceneManagement;

using Item = SydaVio.Extensions.Components.Inventory.Item;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using GoliathScriptMachine;

namespace SydaVio.Entities.Gadgets
{
	public class StoryGadget : IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public StoryGadget(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			actionList.Insert(0, new UIDelegatePopupAction("Read", () =>
			{
				// Reads from GameController.instance.database at click time, not from
				// ConfigDatabase.instance as the other gadgets do.
				var header = GameController.instance.database.GetSection("items", name).GetString("header", "");
				var body = GameController.instance.database.GetSection("items", name).GetString("content", "");

				GameController.Service<UIWindowServices>().GetWindow<UIStoryWindow>().ShowStory(header, body, () =>
					{
						var script = GameController.instance.database.GetSection("items", name).GetString("closeScript", "");

						// An empty or missing closeScript means closing the window does nothing
						// more.
						if (!string.IsNullOrEmpty(script))
						{
							ScriptMachine sm = ScriptMachine.DeserializeLocal(script);
							// The key uses the item name, not a per-item guid, so every copy of
							// this item shares one script context.
							sm.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(name + script));
							sm.Execute();
						}
					});
			}));
		}
	}
}
