/*
 * Starts the Fader service's blink fade with an empty callback, so nothing runs when the fade
 * ends.
 */
using GoliathScriptMachine;
using SydaVio.Main.Services;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class SetFadeAction : ScriptNode
	{
		public override void Do()
		{
			Core.GameController.Service<Fader>().BlinkFade(delegate
			{

			});
		}
	}
}
