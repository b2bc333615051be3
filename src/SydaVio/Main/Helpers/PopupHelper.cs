/*
 * Adds popup actions for an inventory slot by reading a class name from the item's row in the
 * "items" table, loading that type through CodeLoader, creating it with constructor arguments and
 * letting the resulting IInventoryAction append to the actions list. The gadget and weapon
 * variants differ only in the config key and the constructor arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.Main.Helpers
{
	public class PopupHelper
	{
		public static void PushGadgetAction(UISlot mSlot, List<UIPopupAction> actions, bool isChest = false)
		{
			Item itemInfo = mSlot.GetItem();
			// An empty "require" value means the item adds no actions.
			string requireString = ConfigDatabase.instance.GetTable("items").GetString(itemInfo.Name, "require", "");
			
			if(!string.IsNullOrEmpty(requireString))
			{
				Type actionHandler = CodeLoader.instance.LoadClass(requireString);
				if(actionHandler != null)
				{
					// The type needs a constructor taking the current character and the item name;
					// otherwise Activator throws, and an instance that is not IInventoryAction is
					// skipped.
					var requireAction = Activator.CreateInstance(actionHandler, GameController.instance.playerEntity.GetCurrentCharacter(), itemInfo.Name) as IInventoryAction;
					
					if (requireAction != null)
					{
						requireAction.ProcessPopupActions(mSlot, actions, isChest);
					}
				}
			}
		}
		
		public static void PushWeaponAction(UISlot mSlot, List<UIPopupAction> actions, bool isChest = false)
		{
			Item itemInfo = mSlot.GetItem();
			string requireString = ConfigDatabase.instance.GetTable("items").GetString(itemInfo.Name, "weaponRequire", "");
			
			if(!string.IsNullOrEmpty(requireString))
			{
				Type actionHandler = CodeLoader.instance.LoadClass(requireString);
				if(actionHandler != null)
				{
					// Weapon handlers are constructed from the item's data instead.
					var requireAction = Activator.CreateInstance(actionHandler, itemInfo.data) as IInventoryAction;
					
					if (requireAction != null)
					{
						requireAction.ProcessPopupActions(mSlot, actions, isChest);
					}
				}
			}
		}
	}
}
