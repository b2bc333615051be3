/*
 * Shows one task part: its title, its icon, and either a checklist of its tasks (when locked) or
 * its crafting requirements (when unlocked). SetPart reads the current set and subset from the
 * hero window's controls. It picks the off or on icon from MechDetailService by parsing the part
 * name as a DetailType. For unlocked parts, GetRequire builds the cost list from the
 * "details_craft" table.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UICharacterTaskQuestListPartBlock : MonoBehaviour
	{
		GameObject taskParent;
		UICharacterTaskBlock[] tasks;
		UICharacterTaskRecipeList recipeList;
		Text category;
		Image icon;
		GameObject locked;

		/// <summary>
		/// Loaded in Awake, so GetRequire works only after Awake has run.
		/// </summary>
		IniDataAcessor craftTable;

		public void Awake()
		{
			this.category = transform.FindChild("title/text").GetComponent<Text>();

			Transform t = transform.FindChild("contents/quest-list");
			taskParent = t.gameObject;
			tasks = new UICharacterTaskBlock[t.childCount];
			for (int i = 0; i < t.childCount; i++)
			{
				tasks[i] = t.GetChild(i).gameObject.AddComponent<UICharacterTaskBlock>();
			}

			this.recipeList = transform.FindChild("contents/require-list").gameObject.AddComponent<UICharacterTaskRecipeList>();
			this.locked = transform.FindChild("contents/icon/lock").gameObject;

			this.icon = transform.FindChild("contents/icon/icon").GetComponent<Image>();

			// The recipe list stays hidden until SetPart shows an unlocked part.
			this.recipeList.gameObject.SetActive(false);

			craftTable = ConfigDatabase.instance.GetTable("details_craft");
		}

		/// <summary>
		/// Looks up row "type_subtype_detail", column "require". Each entry is either "name:count"
		/// or a bare name, which counts as 1. For example, "plank:3" gives Item("plank", 3) and
		/// "plank" gives Item("plank", 1). Empty pieces are dropped, so "plank::3" also gives a
		/// count of 3. A count that is not a number makes int.Parse throw.
		/// </summary>
		public SydaVio.Extensions.Components.Inventory.Item[] GetRequire(string type, string subtype, string detail)
		{
			string[] requireString = craftTable.GetStringArray(type + "_" + subtype + "_" + detail, "require");
			SydaVio.Extensions.Components.Inventory.Item[] require = new SydaVio.Extensions.Components.Inventory.Item[requireString.Length];
			for (int i = 0; i < requireString.Length; i++)
			{
				string[] tmp = requireString[i].Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (tmp.Length == 1)
				{
					require[i] = new SydaVio.Extensions.Components.Inventory.Item(tmp[0], 1);
				}
				else
				{
					require[i] = new SydaVio.Extensions.Components.Inventory.Item(tmp[0], int.Parse(tmp[1]));
				}
			}
			return require;
		}

		public void SetPart(SydaVio.Services.CharacterTaskPart part)
		{
			// Set and subset are read from the UIHeroWindow on every call, so the block shows
			// whatever that window's selectors currently hold.
			var set = SydaVio.Core.GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UICharacterTaskMechSelectorControl>().GetSetName();
			var subSet = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UICharacterTasksControl>().GetSubSetName();

			this.category.text = part.name;
			if (part.isLocked)
			{
				// The parse ignores case but throws if part.name matches no DetailType name.
				icon.sprite = SydaVio.Core.GameController.Service<SydaVio.Services.MechDetailService>().GetIconOff(set, subSet, (MechDetailService.DetailType)Enum.Parse(typeof(MechDetailService.DetailType), part.name, true));
				this.taskParent.SetActive(true);
				this.recipeList.gameObject.SetActive(false);
				// Task rows beyond part.tasks.Length are hidden. Tasks beyond the number of rows
				// are not shown.
				for (int i = 0; i < this.tasks.Length; i++)
				{
					if (i < part.tasks.Length)
					{
						this.tasks[i].gameObject.SetActive(true);
						this.tasks[i].SetText(part.tasks[i].GetDescription());
						this.tasks[i].SetCompleted(part.tasks[i].isCompleted);
					}
					else
					{
						this.tasks[i].gameObject.SetActive(false);
					}
				}
			}
			else
			{
				// An unlocked part swaps the checklist for its crafting cost.
				this.taskParent.SetActive(false);
				this.recipeList.gameObject.SetActive(true);
				icon.sprite = SydaVio.Core.GameController.Service<SydaVio.Services.MechDetailService>().GetIconOn(set, subSet, (MechDetailService.DetailType)Enum.Parse(typeof(MechDetailService.DetailType), part.name, true));
				this.recipeList.SetupCost(GetRequire(set, subSet, part.name));
			}
			// The lock overlay follows isLocked in both branches.
			this.locked.SetActive(part.isLocked);
		}
	}
}
