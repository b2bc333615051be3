/*
 * Adds a repair entry to the popup of a weapon whose blow count is below its configured
 * punchLimit. Repairing resets that count, the item's progress and its broken flag on the item in
 * the slot.
 */
using SydaVio.Entities.Player;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Entities.Gadgets
{
    public class WeaponRepair : IInventoryAction
    {
        /// <summary>
        /// Holds a shallow copy of the table passed in; the repair itself writes to the slot item's
        /// own table.
        /// </summary>
        private Hashtable data;
        private XmlSectionAccessor config;
        public WeaponRepair(Hashtable data)
        {
            this.data = data != null ? (Hashtable)data.Clone() : null;
            if (this.data != null)
            {
                if (this.data.ContainsKey("config") && this.data.ContainsKey("name"))
                {
                    // The "config" key names the accessor and "name" names the section. Without
                    // either key, or with null data, config stays null and no repair is offered.
                    config = (XmlConfigDatabase.GetConfigAccessor(this.data["config"].ToString()).GetSection(this.data["name"].ToString()));
                }
                else
                {
                    config = null;
                }
            }
        }
        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            // A worn weapon in the bag (an equipped one wears a copy of its data) gets back its punchLimit blows.
            if (config == null || slot.container != "inventory" || !data.ContainsKey("punch_count")) return;
            // punchLimit is truncated to int. A missing value gives 0, and then any count of 0 or
            // more hides the entry.
            int limit = (int)config.GetFloat("punchLimit", 0);
            // This check reads the copy taken at construction, not the slot item's current table.
            if (System.Convert.ToSingle(data["punch_count"]) >= limit) return;
            actionList.Insert(0, new UIDelegatePopupAction("_MENU_REPAIRING", () => {
                Hashtable itemData = slot.GetItem().data;
                itemData["punch_count"] = limit;
                itemData["progress"] = 1f;
                itemData["isBroken"] = false;
                // After its data is changed in place, the same item is set back into the slot.
                slot.SetItem(slot.GetItem());
            }));
        }
    }
}
