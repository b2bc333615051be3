/*
 * Shows the description of whichever building the list selects: on each EVENT_BUILD_SELECTED it
 * takes the recipe name from objects[0] and writes its PlayerBaseService description, passed
 * through T._, to the child Text.
 */
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.BaseWindow 
{
    internal class UIBuildingDescriptionControl : UIControl 
    {
        private Text m_Text;

        public override void Awake() 
        {
            base.Awake();

            m_Text = GetComponentInChildren<Text>();

            GlobalEvents.AttachToEvent(UIBuildingList.EVENT_BUILD_SELECTED, (eventName, objects) => 
            {
                string recipe = (string)objects[0];
                m_Text.text = T._(GameController.Service<PlayerBaseService>().GetTextDescription(recipe));
            });
        }
    }
}
