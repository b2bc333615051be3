/*
 * Window that, after the base setup, creates a UIGadgetController control on its child named
 * "container".
 */
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.UI.UISystem.Gadgets
{
    public class UIGadgetWindow : UIWindow
    {
        public override void Awake()
        {
            base.Awake();
            this.CreateControl<UIGadgetController>("container");
        }
    }
}
