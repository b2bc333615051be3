/*
 * A window whose only setup after the base Awake is to create a UIMainMenuController on its
 * "container" child.
 */
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.MainMenuWindow
{
    public class UIMainMenuWindow : UIWindow
    {
        public override void Awake()
        {
            base.Awake();

            UIMainMenuController ctrl = CreateControl(typeof(UIMainMenuController), "container") as UIMainMenuController;
        }
    }
}
