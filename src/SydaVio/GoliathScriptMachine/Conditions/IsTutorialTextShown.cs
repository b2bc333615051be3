using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    // Whether the tutorial's text (ShowTutorialTextAction) is on screen: the player has not closed it yet.
    internal class IsTutorialTextShown : ScriptNode
    {
        public override bool Check()
        {
            // activeSelf reads the window's own flag, so it can still be true while a parent
            // object is inactive.
            bool isShown = GameController.Service<UIWindowServices>().GetWindow<UITutorialTextInfo>().gameObject.activeSelf;

            if (GetValue("Not", "") == "true")
            {
                return !isShown;
            }
            else
            {
                return isShown;
            }
        }
    }
}
