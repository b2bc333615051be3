/*
 * Opens the dialogue whose path is stored under "dialoguePath" in the node entity's config, using
 * its "dialogueIcon" as the icon and the machine's global context. Nothing is shown without an
 * entity, a config or a path.
 */
using GoliathScriptMachine;
using SydaVio.DialogueSystem;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class StartDialogueFromConfig : ScriptNode
	{
		public override void Do()
		{
			GameEntity entity = GetMeta("Entity") as GameEntity;
			string icon = null;
			if (entity != null && entity.config != null)
			{
                icon = entity.config.GetString("dialogueIcon", "");
			}

            string path = entity != null && entity.config != null ? entity.config.GetString("dialoguePath", null) : null;

            if (!string.IsNullOrEmpty(path))
            {
                Core.GameController.Service<SydaVio.DialogueSystem.DialoguesService>().Show(icon, path, entity, parent_machine.globalContext);
            }
		}
	}
}
