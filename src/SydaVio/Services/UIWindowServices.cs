/*
 * Attaches window components to UI objects already present in the scene and keys them by object
 * name. Init creates the full set in a fixed order and sets each one's initial visibility.
 * CreateNewWindow searches under the given parent, or under the "Canvas" object, and falls back to
 * "MapCanvas". Update routes keyboard shortcuts, Escape/Start and Tab/Option to the pause menu and
 * the tabbed inventory window, then runs SpecialUpdate on windows that request it. Windows are
 * looked up either by name or as the first window of a given type.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.Base;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Services
{
    class UIWindowServices : BaseService
    {
        /// <summary>
        /// Filled only by CreateNewWindow and created in Init, so creating a window before Init
        /// fails on a null dictionary. Dictionary.Add throws if a name is registered twice.
        /// </summary>
        Dictionary<String, UIWindow> windows;

        /// <summary>
        /// Returns null after logging an error when the object exists under neither the chosen
        /// parent nor MapCanvas.
        /// </summary>
        public UIWindow CreateNewWindow(Type type, String uiObjectName, Transform parent = null)
        {
            if (parent == null)
            {
                parent = GameObject.Find("Canvas").transform;
            }

            Transform child = parent.FindTransformByName(uiObjectName);
            if (child == null)
            {
                // The fallback replaces parent even when the caller supplied one, so the error
                // message then names MapCanvas.
                parent = GameObject.Find("MapCanvas").transform;
                child = parent.FindTransformByName(uiObjectName);
            }

            if (child == null)
            {
                Debug.LogError("Object:" + uiObjectName + " in " + parent.name + " not Found!!");
                return null;
            }

            // type must derive from UIWindow, or the cast throws InvalidCastException.
            UIWindow window = (UIWindow)child.gameObject.AddComponent(type);

            windows.Add(uiObjectName, window);
            return window;
        }

        public UIWindow GetWindowByName(String uiObjectName)
        {
            if (windows.ContainsKey(uiObjectName)) return windows[uiObjectName];

            return null;
        }

        /// <summary>
        /// Returns the first window of type T in dictionary enumeration order, or null if none
        /// matches.
        /// </summary>
        public T GetWindow<T>() where T : UIWindow
        {
            foreach (var window in this.windows)
            {
                if (window.Value is T)
                {
                    return window.Value as T;
                }
            }
            return null;
        }



        public override bool NeedUpdate()
        {
            return true;
        }

        public override bool NeedLateUpdate()
        {
            return false;
        }

        /// <summary>
        /// The dictionary must exist before the first CreateNewWindow call. POIDebugWindow is shown
        /// only when MegaConsole is enabled, and the two global map windows are deactivated after
        /// every other window has been created.
        /// </summary>
        public override void Init()
        {
            windows = new Dictionary<string, UIWindow>();
            var TabUIWindow = CreateNewWindow(typeof(UI.UISystem.HeroWindow.UIHeroWindow), "inventory-window");
            TabUIWindow.SetActive(false);

            var CampWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.CampWindow.UICampWindow), "camp-window");
            CampWindow.SetActive(false);

            var craftWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.MechMaker.MechMakerWindow), "mech-maker");
            craftWindow.SetActive(false);

            var TutorialTextInfo = CreateNewWindow(typeof(SydaVio.UI.UISystem.Base.UITutorialTextInfo), "tutorial-panel");
            TutorialTextInfo.SetActive(false);

            var garageWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.Garage.GarageWindow), "garage-window");
            garageWindow.SetActive(false);

            var UIStoryWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.StoryWindow.UIStoryWindow), "ui-story-window");
            UIStoryWindow.SetActive(false);

            var MinimapWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.MiniMap.UIMinimapWindow), "ui-mini-map");
            MinimapWindow.SetActive(true);


            var ui_global_map_popup = CreateNewWindow(typeof(SydaVio.UI.UISystem.GlobalMap.UIGlobalMapPopup), "ui-global-map-popup");


            var GlobalMap = CreateNewWindow(typeof(SydaVio.UI.UISystem.GlobalMap.UIGlobalMap), "ui-global-map");

            var BaseWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.BaseWindow.UIBaseWindow), "ui-base-window");
            BaseWindow.SetActive(false);

            var PauseWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.PauseMenu.UIPauseMenuWindow), "ui-pause-menu");
            PauseWindow.SetActive(false);

            var OptionWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.OptionsMenu.UIOptionsWindow), "ui-options-menu");
            OptionWindow.SetActive(false);

            var DeathWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.DeathWindow.UIDeathWindow), "ui-death-menu");
            DeathWindow.SetActive(false);

            var pepMenu = CreateNewWindow(typeof(SydaVio.UI.UISystem.Gadgets.UIGadgetWindow), "ui-gadget-window");
            pepMenu.SetActive(true);

            var tutStateHelper = CreateNewWindow(typeof(SydaVio.UI.UISystem.TutorialStates.UITutorialWindow), "ui-tutorial-hb");
            tutStateHelper.SetActive(false);

            var tutHints = CreateNewWindow(typeof(SydaVio.UI.UISystem.TutorialHelpers.UITutorialHelpersWindow), "ui-tutorial-notifications");
            tutHints.SetActive(false);

            var UIStoryNotify = CreateNewWindow(typeof(SydaVio.UI.UISystem.StoryWindow.UIWeaponMeleeNotifyWindow), "melee-broken-panel");
            UIStoryNotify.SetActive(false);

            var UIStoryShootingNotify = CreateNewWindow(typeof(SydaVio.UI.UISystem.StoryWindow.UIWeaponShootingNotifyWindow), "shooting-broken-panel");
            UIStoryShootingNotify.SetActive(false);

            var loadWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.LoadWindow.UILoadWindow), "ui-load-menu");
            loadWindow.SetActive(false);

            var mechWindow = CreateNewWindow(typeof(SydaVio.UI.UISystem.MechWindow.UIMechWindow), "ui-mech-window");
            mechWindow.SetActive(false);

            var POIDebug = CreateNewWindow(typeof(SydaVio.UI.UISystem.UIDebug.POIDebugWindow), "POIDebugWindow") as UI.UISystem.UIDebug.POIDebugWindow;
            if (SydaVio.Main.Helpers.MegaConsole.enabled)
            {
                POIDebug.SetActive(true);
            }
            else
            {
                POIDebug.SetActive(false);
            }

            ui_global_map_popup.SetActive(false);
            GlobalMap.SetActive(false);
        }

        public override void OnServiceStart()
        {
        }

        /// <summary>
        /// Runs only for non-gamepad input. M, I, J and P map to hero-window tabs 2, 0, 1 and 3.
        /// With the window open and showing tab 0, pressing M selects tab 2, and pressing M again
        /// closes it. With the window closed, any of these keys opens it on that key's tab.
        /// Open-state checks pass the "herowindow" context to GetKeyDown, while closed-state checks
        /// use the default.
        /// </summary>
        public void ProcessKeyboardHelpers()
        {
            if (!GameController.instance.inputService.IsGamepad())
            {
                var hero_window = GetWindowByName("inventory-window");

                bool isHeroWindowActive = hero_window.isActiveAndEnabled;
                if (isHeroWindowActive)
                {
                    if (GameController.instance.inputService.GetKeyDown(KeyCode.M, "herowindow"))
                    {
                        int tabInd = hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().GetTab();
                        if (tabInd != 2)
                        {
                            hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(2);
                            return;
                        }
                        else
                        {
                            hero_window.SetActive(false);
                        }

                    }
                    else if (GameController.instance.inputService.GetKeyDown(KeyCode.I, "herowindow"))
                    {
                        int tabInd = hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().GetTab();
                        if (tabInd != 0)
                        {
                            hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(0);
                            return;
                        }
                        else
                        {
                            hero_window.SetActive(false);
                        }
                    }
                    else if (GameController.instance.inputService.GetKeyDown(KeyCode.J, "herowindow"))
                    {
                        int tabInd = hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().GetTab();
                        if (tabInd != 1)
                        {
                            hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(1);
                            return;
                        }
                        else
                        {
                            hero_window.SetActive(false);
                        }
                    }
                    else if (GameController.instance.inputService.GetKeyDown(KeyCode.P, "herowindow"))
                    {
                        int tabInd = hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().GetTab();
                        if (tabInd != 3)
                        {
                            hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(3);
                            return;
                        }
                        else
                        {
                            hero_window.SetActive(false);
                        }
                    }

                }
                else
                {
                    if (GameController.instance.inputService.GetKeyDown(KeyCode.M))
                    {
                        hero_window.SetActive(true);
                        hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(2);
                    }
                    else if (GameController.instance.inputService.GetKeyDown(KeyCode.I))
                    {
                        hero_window.SetActive(true);
                        hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(0);
                    }
                    else if (GameController.instance.inputService.GetKeyDown(KeyCode.J))
                    {
                        hero_window.SetActive(true);
                        hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(1);
                    }
                    else if (GameController.instance.inputService.GetKeyDown(KeyCode.P))
                    {
                        hero_window.SetActive(true);
                        hero_window.GetControl<UI.UISystem.HeroWindow.UITabHeroWindow>().SelectTab(3);
                    }
                }

            }
        }

        /// <summary>
        /// Nothing runs while the player's character gear is enabled. Escape/Start opens the pause
        /// menu first. When Tab was not pressed, the else branch also checks Escape directly
        /// through Input, so one Escape press can open the pause menu and close the inventory in
        /// the same frame.
        /// </summary>
        public override void Update()
        {
            if (GameController.instance.playerEntity != null && GameController.instance.playerEntity.playerManager.characterGearEnabled)
                return;
            ProcessKeyboardHelpers();

            if (GameController.instance.inputService.GetKeyDown(KeyCode.Escape) || GameController.instance.inputService.StartWasPressed())
            {
                AudioHelper.PostEvent("Play_MenuEsc");
                this.GetWindow<UI.UISystem.PauseMenu.UIPauseMenuWindow>().SetActive(true);
            }
            if (GameController.instance.inputService.GetKeyDown(KeyCode.Tab) || GameController.instance.inputService.OptionWasPressed())
            {
                // Toggles on the GameObject's own active flag rather than on isActiveAndEnabled,
                // which the shortcut handler uses.
                bool isActive = GetWindowByName("inventory-window").gameObject.activeSelf;

                if (isActive)
                {
                    AudioHelper.PostEvent("Play_CloseWindow");
                    GetWindowByName("inventory-window").SetActive(false);
                }
                else
                {
                    AudioHelper.PostEvent("Play_OpenWindow");
                    GetWindowByName("inventory-window").SetActive(true);
                }
            }
            else
            {
                // The "herowindow" context versions of Tab/Option only close the inventory window;
                // they never open it.
                if (GameController.instance.inputService.GetKeyDown(KeyCode.Tab, "herowindow") || GameController.instance.inputService.OptionWasPressed("herowindow"))
                {
                    GetWindowByName("inventory-window").SetActive(false);
                    AudioHelper.PostEvent("Play_CloseWindow");
                }
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    GetWindowByName("inventory-window").SetActive(false);
                    AudioHelper.PostEvent("Play_CloseWindow");
                }
            }

            // Runs after all input handling, so windows see this frame's open/close changes.
            foreach (var window in windows.Values)
            {
                if (window.NeedSpecialUpdate())
                    window.SpecialUpdate();
            }
        }

        public override void LateUpdate()
        {
        }

        public override void Serialize(string directory, System.Collections.Hashtable data, System.Collections.Hashtable dtWorld)
        {

        }

        public override void Destroy()
        {
        }

    }
}
