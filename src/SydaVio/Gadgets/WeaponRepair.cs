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
        private Hashtable data;
        private XmlSectionAccessor config;
        public WeaponRepair(Hashtable data)
        {
            this.data = data != null ? (Hashtable)data.Clone() : null;
            if (this.data != null)
            {
                if (this.data.ContainsKey("config") && this.data.ContainsKey("name"))
                {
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

        }
    }
}
