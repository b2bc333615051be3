/*
 * Chooses the first transition listed by the dialogue UI by invoking OnChooseAnswer with it, so at
 * least one transition must be listed.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Test
{	
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.DialogueSystem;
	using System.Collections.Generic;

	class Test_ChooseTransitionAction : ScriptNode
	{
		public override void Do()
		{
			List<DialogueTransition> list = GameController.Service<DialoguesService>().dialogueUiSystem.GetTransitions();
			GameController.Service<DialoguesService>().dialogueUiSystem.OnChooseAnswer.Invoke(list[0]);
		}
	}
}
