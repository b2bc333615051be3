/*
 * A window that, after the base Awake, creates a UIMinimap control on its "map" child.
 */
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Extensions;

namespace SydaVio.UI.UISystem.MiniMap
{
    class UIMinimapWindow : UIWindow
    {
        public void Awake()
        {
            base.Awake();
            
            UIMinimap minimap = (UIMinimap)CreateControl(typeof(UIMinimap), "map");
        }
    }
}
