/*
 * Fills a list of part blocks for the selected set and subset. Awake adds a
 * UICharacterTaskQuestListPartBlock to each child, and from then on every EVENT_SUBTYPE_SELECTED
 * triggers UpdateParts. UpdateParts reads the set name from the mech selector and the subset name
 * from the tasks control, gets the parts from CharacterTaskService, and fills the blocks in order.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Extensions.Components;
using SydaVio.UI.UISystem.Base;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UICharacterTaskQuestList : UIControl
	{
		UICharacterTaskQuestListPartBlock[] parts;

		public override void Awake()
		{
			base.Awake();

			this.parts = new UICharacterTaskQuestListPartBlock[base.transform.childCount];
			for (int i = 0; i < base.transform.childCount; i++)
			{
				this.parts[i] = base.transform.GetChild(i).gameObject.AddComponent<UICharacterTaskQuestListPartBlock>();
			}

			GlobalEvents.AttachToEvent("EVENT_SUBTYPE_SELECTED", (string eventName, object[] objects) =>
				{
					this.UpdateParts();
				});
		}

		public void UpdateParts()
		{
			var set = this.GetControl<UICharacterTaskMechSelectorControl>().GetSetName();
			var subSet = this.GetControl<UICharacterTasksControl>().GetSubSetName();
			CharacterTaskPart[] activeParts = GameController.Service<CharacterTaskService>().GetParts(set, subSet);
			// If the service returns more parts than there are child blocks, the extra parts are
			// not shown. Blocks without a part are hidden.
			for (int i = 0; i < this.parts.Length; i++)
			{
				if (i < activeParts.Length)
				{
					this.parts[i].gameObject.SetActive(true);
					this.parts[i].SetPart(activeParts[i]);
				}
				else
				{
					this.parts[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
