/*
 * Works out and shows what destructing a mech gives back. SetMech reads the "require" lists from
 * the four details_craft sections for the mech's head, body, hand and leg, and adds up the amounts
 * for each item name. Each total is divided by 2, or by 3 if the mech is dead, and rounded up.
 * UpdatePrice fills up to eight display slots with the results. Increase adds each computed item
 * to the "inventory" container, so it only has something to give after SetMech has run.
 */
namespace SydaVio.UI.UISystem.MechMaker.Destruct
{
	using Components.Character;
	using SydaVio.Core;
	using SydaVio.Entities.Player;
	using SydaVio.Extensions;
	using SydaVio.Extensions.Components.Inventory;
	using SydaVio.UI.UISystem.Base;
	using SydaVio.UI.UISystem.HeroWindow;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class UIDestructPrice : UIControl
	{
		private List<Item> itemPrice = new List<Item>();

		private Transform[] costTransforms;

		private Dictionary<string, int> price;

		public override void Awake()
		{
			base.Awake();
			
			// There are eight display slots, the left four first and then the right four; item i
			// of itemPrice goes into slot i.
			this.costTransforms = new Transform[]{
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
			foreach(var transform in costTransforms)
				transform.gameObject.SetActive(false);
		}

		public void SetMech(CharacterEntity entity)
		{
			string MechType = entity.GetMechType();

			SydaVio.Components.Character.MechMakerComponent MechSet = entity.GetComponent<MechMakerComponent>();

			// Section keys are built as type_part_suffix, so type T with head value h reads
			// section "T_h_Head".
			IniSectionAccessor[] parts = new IniSectionAccessor[]{
				ConfigDatabase.instance.GetSection("details_craft", MechType + "_" + MechSet.GetHead() + "_Head"),
				ConfigDatabase.instance.GetSection("details_craft", MechType + "_" + MechSet.GetBody() + "_Body"),
				ConfigDatabase.instance.GetSection("details_craft", MechType + "_" + MechSet.GetHands() + "_Hand"),
				ConfigDatabase.instance.GetSection("details_craft", MechType + "_" + MechSet.GetLegs() + "_Leg")
			};

			price = new Dictionary<string, int>();
			foreach(var part in parts)
			{
				var items = part.GetStringArray("require");
				foreach(var item in items)
				{
					// Each entry is "name:amount". The same name coming from different parts adds
					// into one total.
					var sp = item.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);

					if(!price.ContainsKey(sp[0]))
						price.Add(sp[0], 0);

					price[sp[0]] += int.Parse(sp[1]);
				}
			}

			itemPrice.Clear();
			foreach(var pair in price)
			{
				// With a total of 5, a living mech returns ceil(2.5)=3 and a dead one returns
				// ceil(1.67)=2; a total of 0 produces no entry.
				int count = Mathf.CeilToInt(pair.Value / (float)(entity.isDeath ? 3 : 2));
				if(count > 0)
					itemPrice.Add(new Item(pair.Key, count));
			}

			UpdatePrice();
		}

		public bool IsAvailable()
		{
			return true;
		}

		public void Increase()
		{
			if(itemPrice != null)
			foreach(var item in itemPrice)
				GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem(item.Clone(), "inventory");
		}

		public void UpdatePrice()
		{
			// All slots are hidden first, so slots left over from an earlier mech with more item
			// types don't stay visible.
			this.ResetTransforms();

			SydaVio.Extensions.Components.Inventory.InventoryService inventory = GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>();

			for(int i = 0; i < itemPrice.Count; i++)
			{
				costTransforms[i].gameObject.SetActive(true);
				costTransforms[i].FindChild("icon/Image").GetComponent<Image>().sprite = itemPrice[i].GetItemIconForInventory();
				costTransforms[i].FindChild("Text").GetComponent<Text>().text = itemPrice[i].GetTextName() + " " + itemPrice[i].Count;
				// The text color is set back to white on every refresh.
				costTransforms[i].FindChild("Text").GetComponent<Text>().color = Color.white;
			}
		}
	}
}
