/*
 * Hides the dialogue service, which is reached here through the service manager instead of
 * GameController.Service.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class EndDialogueAction : ScriptNode
	{
		public override void Do()
		{
			GameController.instance.serviceManager.GetService<SydaVio.DialogueSystem.DialoguesService>().Hide();
		}
	}
}
