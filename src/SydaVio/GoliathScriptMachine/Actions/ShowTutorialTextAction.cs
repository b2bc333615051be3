/*
 * Opens the tutorial text window with the "text" value. It is skipped when that value is empty or
 * missing.
 */
using GoliathScriptMachine;
using SydaVio.UI.UISystem.Base;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions
{
	public class ShowTutorialTextAction : ScriptNode
	{
		public override void Do()
		{
			string text = GetValue("text", "");
			if (!string.IsNullOrEmpty(text))
			{
				Core.GameController.Service<UIWindowServices>().GetWindow<UITutorialTextInfo>().Show(text);
			}
		}
	}
}
