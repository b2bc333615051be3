/*
 * Contract for handling the popup action list of an inventory UI slot, with a flag that marks the
 * chest context.
 */
using System.Collections.Generic;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.UI.Inventory;

namespace SydaVio.Main.Interfaces
{
	public interface IInventoryAction
	{
        void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest);
	}
}
