/*
 * Gives an item a "Read" popup entry. Reading unlocks a world on the current user profile, shows a
 * notification card and consumes one of the item from its slot.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Profile;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using System.Collections.Generic;
namespace SydaVio.Entities.Gadgets
{
    public class UnlockWorldGadget : IInventoryAction
    {
        private GameEntity owner;
        private string name;
        public UnlockWorldGadget(GameEntity entity, string name)
        {
            owner = entity;
            this.name = name;
        }
        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            actionList.Insert(0, new UIDelegatePopupAction("Read", () => {
                // The world index comes from the item's "world" config value, read at click time;
                // a missing value gives 0.
                int worldindex = GameController.instance.database.GetSection("items", name).GetInt("world", 0);
                UserProfileManager.GetInstance().GetCurrentProfile().UnlockWorld(worldindex);
                GameController.Service<NotificationService>().ShowCard("_NARRATIVE_WORLD_UNLOCK_HEADER", "_NARRATIVE_WORLD_UNLOCK_DESCRIPTION", null, null);
                // One item is removed from the clicked slot only after the unlock and the card.
                slot.RemoveItem(1);
            }));
        }
    }
}
