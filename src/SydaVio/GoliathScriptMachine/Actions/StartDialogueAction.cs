/*
 * Opens the dialogue named by the "dialogue" metadata for the node's Entity, with the machine's
 * global context. The icon comes from the entity's "dialogueIcon" config value, or is null when
 * there is no entity or config.
 */
using SydaVio.Core;
using SydaVio.DialogueSystem;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class StartDialogueAction : QuestPackNode
	{
		public override void Do()
		{
			GameEntity entity = GetMeta("Entity") as GameEntity;
			string icon = null;
			if (entity != null && entity.config != null)
			{
				icon = entity.config.GetString("dialogueIcon", "");
			}
			GameController.Service<SydaVio.DialogueSystem.DialoguesService>().Show(icon, GetValueMeta("dialogue") as string, entity, parent_machine.globalContext);
		}
	}
}
