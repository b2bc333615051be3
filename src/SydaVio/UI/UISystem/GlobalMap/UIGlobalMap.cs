/*
 * Opens the global map window and keeps it in step with the input service. Awake builds the
 * point-header, map controller, link manager and context-button controls from paths under
 * "content". Start then builds the controller's links and availability and activates it. SetActive
 * ties visibility to the "globalmap" input frame and to whether the window takes pointer input. On
 * each show it refreshes availability, map points and links, switches all lines off, and toggles
 * the links around the world point picked by the current world's uuid.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Libs.Input;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.GlobalMap
{
    class UIGlobalMap : UIWindow
    {
        public const string inputlayer = "globalmap";
        UIGlobalMapController mapController;

        public void Awake()
        {
            base.Awake();
            
            UIMapPointHeader upHeader = (UIMapPointHeader)CreateControl(typeof(UIMapPointHeader), "content/ui-point-header-reversed");
            UIMapPointHeader upHeaderNonRev = (UIMapPointHeader)CreateControl(typeof(UIMapPointHeader), "content/ui-point-header");
            UIMapPointHeader cWHeader = (UIMapPointHeader)CreateControl(typeof(UIMapPointHeader), "content/ui-current-world");
            UIMapPointHeader cWRHeader = (UIMapPointHeader)CreateControl(typeof(UIMapPointHeader), "content/ui-current-world-reversed");
            mapController = (UIGlobalMapController)CreateControl(typeof(UIGlobalMapController), "content");
            UIGlobalMapLinkManager linkManager = (UIGlobalMapLinkManager)CreateControl(typeof(UIGlobalMapLinkManager), "content/links");
            UIContextButtonPanel contextButtonPanel = (UIContextButtonPanel)CreateControl(typeof(UIContextButtonPanel), "content/content-buttons");
           
            GameController.instance.inputService.DropEvent();
        }

        /// <summary>
        /// Start runs after Awake, so mapController already exists here, and links and availability
        /// are built before the controller is activated.
        /// </summary>
        public void Start()
        {
            mapController.BuildLinks();
            mapController.BuildAvailability();
            mapController.SetActive(true);
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            // The ContainsFrame check keeps repeated SetActive(true) calls from pushing the same
            // frame twice.
            if (!GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
            {
                GameController.instance.inputService.PushFrame(inputlayer);
            }

            if (!flag)
            {
                GameController.instance.inputService.RemoveFrame(inputlayer);
                mf.blocksRaycasts = false;
                mf.interactable = false;
            }

            if (flag)
            {
                GetControl<UIGlobalMapController>().UpdateAvailability();
                GetControl<UIGlobalMapController>().UpdateMapPoints();
                GetControl<UIGlobalMapLinkManager>().UpdateLinks();
                // Lines are switched off before ToggleAround runs on the current world's point.
                GetControl<UIGlobalMapLinkManager>().ToggleLines(false);

                int idx = 0;
                // TryParse sets idx to 0 when uuid is not an integer, so a non-numeric uuid picks
                // worldPoints[0], while uuid "3" picks worldPoints[3].
                int.TryParse(GameController.instance.worldLoadInfo.uuid, out idx);
                GetControl<UIGlobalMapLinkManager>().ToggleAround(GetControl<UIGlobalMapController>().worldPoints[idx]);


                mf.blocksRaycasts = true;
                mf.interactable = true;
                AudioHelper.PostEvent("Play_OpenWindow");
            }

        }
    }
}
