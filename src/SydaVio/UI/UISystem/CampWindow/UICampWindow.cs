/*
 * Runs the camp crafting window. Awake builds its tab strip, buttons, recipe list, recipe details
 * and gamepad hints from child paths. Opening the window through SetActive pushes an input frame,
 * picks the tab, remembers where the player stood, focuses the craft list and locks the player
 * controller. Closing it removes the frame and unlocks the controller. Update closes the window
 * once the player moves 7 units or more from where it was opened.
 */
using UnityEngine;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Core;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.Character;
using SydaVio.Services;

namespace SydaVio.UI.UISystem.CampWindow
{
    class UICampWindow : UIWindow
    {
        /// <summary>
        /// Name of the input frame pushed while the window is open and removed when it closes.
        /// </summary>
        public const string inputlayer = "UICampWindow";

        /// <summary>
        /// Distance in world units the player may walk from m_StartPosition before the window
        /// closes itself.
        /// </summary>
        int m_DistanceToClose = 7;
        Vector3 m_StartPosition;

        //Setup
        UICampTabWindow campTabs;

        public override void Awake()
        {
            base.Awake();
            campTabs = CreateControl<UICampTabWindow>("header/tabs");
            var buttons = CreateControl<UIContextButtonPanel>("content-buttons");
            var craftList = CreateControl<UICraftList>("craft-contents/left/list/container/Panel");
            var descriptionName = CreateControl<UIRecipeDescriptionControl>("craft-contents/right/description/Text");
            var nameName = CreateControl<UIRecipeNameControl>("craft-contents/right/header/header-text");
            var components = CreateControl<UIRecipeRequiredComponents>("craft-contents/right/components/container");
            var instruments = CreateControl<UIRecipeRequiredInstruments>("craft-contents/right/components/required-instruments");
            var leftLayer = CreateControl<UIGamepadHelper>("header/LB/Text");
            var rightLayer = CreateControl<UIGamepadHelper>("header/RB/Text");
        }

        public void Update()
        {
            // The distance is measured from where the window was opened. For example, opened at
            // the origin, a player at (5, 0, 5) is about 7.07 away, so the window closes.
            if (Vector3.Distance(m_StartPosition, GameController.instance.playerEntity.transform.position) >= m_DistanceToClose)
            {
                SetActive(false);
            }
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
            // The frame is pushed only if absent, so opening an already open window does not stack
            // duplicate frames.
            if (!GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
            {
                GameController.instance.inputService.PushFrame(inputlayer);
            }
            if (!flag)
            {
                GameController.instance.inputService.RemoveFrame(inputlayer);
            }
            if (flag)
            {
                // Tabs are chosen in order: tab 0, then tab 1 with a weapon maker on the player's
                // base, then tab 2 with an alchemical machine. With both items present, tab 2 is
                // the last one set.
                campTabs.DeactivateAllTabs();
                campTabs.SetActiveTab(0);
                if (GameController.Service<PlayerBaseService>().IsPlayerOnBase())
                {
                    if (GameController.Service<PlayerBaseService>().IsContainItem("WeaponMakerEntity"))
                    {
                        campTabs.SetActiveTab(1);
                    }

                    if (GameController.Service<PlayerBaseService>().IsContainItem("AlchemicalMachineEntity"))
                    {
                        campTabs.SetActiveTab(2);
                    }
                }
               
                campTabs.CheckRBLBVisibility();
                // This becomes the anchor for the walk-away check in Update.
                m_StartPosition = GameController.instance.playerEntity.transform.position;
                SetFocus(GetControl<UICraftList>());
                AudioHelper.PostEvent("Play_OpenWindow");
            }
            // The controller lock follows the flag, so player movement is locked while the window
            // is open and released when it closes.
            if (GameController.instance.playerEntity != null)
            {
                PlayerController playerController = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>();
                if (playerController != null)
                {
                    playerController.Lock = flag;
                }
            }
        }
    }
}
