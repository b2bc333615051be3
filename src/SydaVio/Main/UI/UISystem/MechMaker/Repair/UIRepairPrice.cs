/*
 * Computes and shows the item cost of repairing a mech. SetMech reads the require lists of the
 * craft config sections for the mech's head, body, hands and legs. It sums each item's counts,
 * halves the totals and keeps the nonzero ones. UpdatePrice shows these costs with have/need
 * counts, IsAvailable checks the inventory against them, and Decrease removes them. SetMech must
 * run before the other three, since they all read itemPrice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.UI.UISystem.Base;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Components.Character;
using SydaVio.Services;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.Main.UI.UISystem.MechMaker.Repair
{
    public class UIRepairPrice : UIControl
    {
        /// <summary>
        /// Eight cost slots, the four under left followed by the four under right, which
        /// UpdatePrice fills by index.
        /// </summary>
        private Transform[] costTransforms;

        private List<Item> itemPrice = new List<Item>();

        private Dictionary<string, int> price;

        public override void Awake()
        {
            base.Awake();

            costTransforms = new Transform[]
                                {
                                     transform.FindChild("left/ing1"),
                                     transform.FindChild("left/ing2"),
                                     transform.FindChild("left/ing3"),
                                     transform.FindChild("left/ing4"),

                                     transform.FindChild("right/ing1"),
                                     transform.FindChild("right/ing2"),
                                     transform.FindChild("right/ing3"),
                                     transform.FindChild("right/ing4")
                                };
        }

        public void ResetTransforms()
        {
            foreach (Transform transform in costTransforms)
            {
                transform.gameObject.SetActive(false);
            }
        }

        public void SetMech(CharacterEntity entity)
        {
            string type = entity.GetMechType();
            MechMakerComponent partComponent = entity.GetComponent<MechMakerComponent>();

            // Section names join the mech type, the part's value and a part suffix. Example: type
            // T with head value 2 gives T_2_Head.
            IniSectionAccessor[] mechSections = new IniSectionAccessor[]
                {                    
                    ConfigDatabase.instance.GetSection("details_craft", type + "_" + partComponent.GetHead() + "_Head"),
                    ConfigDatabase.instance.GetSection("details_craft", type + "_" + partComponent.GetBody() + "_Body"),
                    ConfigDatabase.instance.GetSection("details_craft", type + "_" + partComponent.GetHands() + "_Hand"),
                    ConfigDatabase.instance.GetSection("details_craft", type + "_" + partComponent.GetLegs() + "_Leg")
                };

            price = new Dictionary<string, int>();
            foreach(var section in mechSections)
            {
                string[] parts = section.GetStringArray("require");

                foreach (var pair in parts)
                {
                    // Each entry has the form name:count, and the count is added to that name's
                    // running total across all four sections.
                    string[] itemNumber = pair.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);

                    if(!price.ContainsKey(itemNumber[0]))
                    {
                        price.Add(itemNumber[0], 0);
                    }

                    price[itemNumber[0]] += int.Parse(itemNumber[1]);
                }
            }

            itemPrice.Clear();
            foreach(var kvpair in price)
            {
                // Uses integer halving: totals of 5 and 1 give 2 and 0. Zero costs are dropped, so
                // an item needed only once in total costs nothing.
                int count = kvpair.Value / 2;
                if (count > 0)
                {
                    itemPrice.Add(new Item(kvpair.Key, count));
                }
            }

            UpdatePrice();
        }

        public bool IsAvailable()
        {
            // Returns true when every cost is covered, and also true when the cost list is empty.
            foreach(var item in itemPrice)
            {
                if (GameController.Service<InventoryService>().GetItemCount(item.Name) < item.Count)
                {
                    return false;
                }
            }
            return true;
        }

        public void Decrease()
        {
            if (itemPrice != null)
            {
                foreach (Item itemInfo in itemPrice)
                {
                    GameController.Service<InventoryService>().RemoveItems(itemInfo.Name, itemInfo.Count);
                }
            }
        }

        public void UpdatePrice()
        {
            // Hiding every slot first clears rows left over from a previous mech that had more
            // cost items.
            ResetTransforms();

            InventoryService service = GameController.Service<InventoryService>();

            for(int i = 0; i < itemPrice.Count; i++)
            {
                costTransforms[i].gameObject.SetActive(true);

                costTransforms[i].FindChild("icon/Image").GetComponent<Image>().sprite = itemPrice[i].GetItemIconForInventory();
                costTransforms[i].FindChild("Text").GetComponent<Text>().text = itemPrice[i].GetTextName() + " " + service.GetItemCount(itemPrice[i].Name) + "/" + itemPrice[i].Count;
                // A count shows white when the inventory covers it and red otherwise.
                costTransforms[i].FindChild("Text").GetComponent<Text>().color = service.GetItemCount(itemPrice[i].Name) >= itemPrice[i].Count ? Color.white : Color.red;
            }
        }
    }
}
