/*
 * Runs the mech maker screen, which has a crafting area, a repair tab and a destruct tab; Awake
 * builds each of them as a child control at a named path. Opening through SetActive(true) pushes
 * the input frame, pauses the game, moves the camera, hides quest tracking and arrows, resets to
 * tab 0 and puts the remembered part ids back on the doll. Closing broadcasts OnDeactivateTab,
 * removes the input frame, saves the doll's part ids and destroys the doll. The need_return flag
 * lets the next SetActive call undo the camera move and the pause. Update closes the window on
 * Escape or the gamepad right button, and crafts on the gamepad left button while tab 0 is
 * selected.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Entities.Constructions;
using SydaVio.Main.Helpers;
using SydaVio.Main.UI.UISystem.MechMaker.Repair;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.UI.Narrative;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.UI.UISystem.MechMaker.Destruct;
using SydaVio.UI.UISystem.MechMaker.Repair;
using System;
using System.Linq;
using UnityEngine;

namespace SydaVio.UI.UISystem.MechMaker
{
    class MechMakerWindow : UIWindow
    {
        /// <summary>
        /// Input frame name used by this window and by the repair controls for their key and button
        /// queries.
        /// </summary>
        public static string inputlayer = "MechMakerWindow";

        /// <summary>
        /// Reset to -1 every time the window opens.
        /// </summary>
        public int previousSlotId = -1;

        /// <summary>
        /// Both cheat flags are switched by the console toggles in DrawConsole.
        /// </summary>
        public bool cheatAchive = false;
        public bool cheatCraft = false;

        public Transform CameraPosition;
        public MechMakerTypeSelector mechMakerTypeSelector;
        public MechMakerDollControl mechMakerDollControl;
        public MechMakerDetailPanel mechMakerDetailPanel;
        public MechMakerTabWindow mechMakerTabWindow;

        public Transform DollPosition;

        /// <summary>
        /// Part ids saved from the doll on close and applied again on the next open; while _hand is
        /// null the restore step is skipped.
        /// </summary>
        string _body = null;
        string _head = null;
        string _hand = null;
        string _leg = null;

        /// <summary>
        /// True after an open, so the next SetActive call plays the camera return animation and
        /// unpauses before it applies the new state.
        /// </summary>
        public bool need_return = false;
        /// <summary>
        /// Each control's window field is set right after it is created, before the type selector's
        /// first UpdateSlots call.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            CreateControl(typeof(UIContextButtonPanel), "content-buttons");
            mechMakerTabWindow = CreateControl(typeof(MechMakerTabWindow), "header") as MechMakerTabWindow;

            mechMakerDollControl = CreateControl(typeof(MechMakerDollControl), "maker-contents/left/mech-panel") as MechMakerDollControl;
            mechMakerDollControl.window = this;
            mechMakerDollControl.DollPosition = DollPosition;
            mechMakerDetailPanel = CreateControl(typeof(MechMakerDetailPanel), "maker-contents/right") as MechMakerDetailPanel;
            mechMakerDetailPanel.window = this;

            mechMakerTypeSelector = CreateControl(typeof(MechMakerTypeSelector), "maker-contents/left/mech-selector") as MechMakerTypeSelector;
            mechMakerTypeSelector.window = this;
            mechMakerTypeSelector.UpdateSlots(false, 0);

            //Repair
            CreateControl(typeof(UIRepairController), "repair-contents");
            CreateControl(typeof(UIRepairMechInfo), "repair-contents/left/mech-panel/mech-info/mech");
            CreateControl(typeof(UIRepairPrice), "repair-contents/right/info-panel");
            CreateControl(typeof(UIRepairSelector), "repair-contents/left/mech-selector");

            //Destruct
            CreateControl(typeof(UIDestructController), "destruct-contents");
            CreateControl(typeof(UIDestructMechInfo), "destruct-contents/left/mech-panel/mech-info/mech");
            CreateControl(typeof(UIDestructPrice), "destruct-contents/right/info-panel");
            CreateControl(typeof(UIDestructSelector), "destruct-contents/left/mech-selector");

            CreateControl<UIGamepadHelper>("header/LB/Text");
            CreateControl<UIGamepadHelper>("header/RB/Text");
            CreateControl<UIGamepadHelper>("maker-contents/left/mech-selector/LT/Text");
            CreateControl<UIGamepadHelper>("maker-contents/left/mech-selector/RT/Text");

            CreateControl<UIGamepadHelper>("repair-contents/left/mech-selector/LT/Text");
            CreateControl<UIGamepadHelper>("repair-contents/left/mech-selector/RT/Text");

            CreateControl<UIGamepadHelper>("destruct-contents/left/mech-selector/LT/Text");
            CreateControl<UIGamepadHelper>("destruct-contents/left/mech-selector/RT/Text");

            // Adds DrawConsole as the "Mech Maker" section of the console.
            MegaConsole.AddFunc("Mech Maker", DrawConsole, null);
        }
        /// <summary>
        /// Draws the two cheat toggles and writes their state straight back into the fields; the
        /// return value is always 0.
        /// </summary>
        private int DrawConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(100));
            cheatAchive = GUILayout.Toggle(cheatAchive, "All details available");
            cheatCraft = GUILayout.Toggle(cheatCraft, "No-cost craft mode");
            GUILayout.EndVertical();

            return 0;
        }
        /// <summary>
        /// Does nothing unless the doll reports that it can craft. After crafting it refreshes the
        /// slots for the current set and closes the window. The first craft stores the storage key
        /// before it shows the cutscene, so the cutscene plays only while that key is absent.
        /// </summary>
        private void CraftEvent()
        {
            if(mechMakerDollControl.CanCraft())
            {
                mechMakerDollControl.CraftDoll(false);
                mechMakerTypeSelector.UpdateSlots(true, mechMakerTypeSelector.m_Selected);
                CloseEvent();
                AudioHelper.PostEvent("Play_Mechmaker_Craft");

                if (!GameController.Service<GlobalStorageService>().ContainsKey("cutscene_mechmaker_first"))
                {
                    GameController.Service<GlobalStorageService>().SetKey("cutscene_mechmaker_first", true);
                    GameController.Service<CutSceneService>().Show("mechmaker_first", null);
                }
            }
        }

        private void CloseEvent()
        {
            SetActive(false);
        }

        public override bool NeedSpecialUpdate()
        {
            return gameObject.activeSelf;
        }

        public override void SpecialUpdate()
        {
            
        }

        /// <summary>
        /// Order on close: tabs get OnDeactivateTab before the base deactivation runs.
        /// UIRepairController uses this message to destroy its preview mech.
        /// </summary>
        public override void SetActive(bool flag)
        {
            if (!flag)
            {
                gameObject.BroadcastMessage("OnDeactivateTab", SendMessageOptions.DontRequireReceiver);
            }

            base.SetActive(flag);

            // The quest window is hidden while the mech maker is open and shown again when it
            // closes.
            GameController.Service<UIQuestsWindow>().Toggle(!flag);

            if (need_return)
            {
                CameraEntity.current.ReturnAnimation();
                GameController.Pause(false);
            }
            // The frame is pushed only when it is not already present, so opening twice does not
            // stack a second frame.
            if (!GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
            {
                GameController.instance.inputService.PushFrame(inputlayer);
            }
            if (!flag)
            {
                GameController.instance.inputService.RemoveFrame(inputlayer);
            }
            // Set after the return step above, so an open that follows another open first undoes
            // the earlier camera move and pause.
            need_return = flag;

            if (flag)
            {
                AudioHelper.PostEvent("Play_Mechmaker_OpenWindow");
                // Every open starts on tab 0, the crafting tab.
                mechMakerTabWindow.SelectTab(0);
                CameraEntity.current.SetAnimation(new CameraMechMakerAnimation(CameraPosition.position, CameraPosition.rotation));
                GameController.Pause(true);
                mechMakerTypeSelector.UpdateSlots(true, mechMakerTypeSelector.m_Selected);
                previousSlotId = -1;
                if (GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveSlots(false).Length == 4)
                {
                    PlayerBaseService service = GameController.instance.serviceManager.GetService<PlayerBaseService>();
                    GarageEntity[] entitys = service.GetEntitys<GarageEntity>();
                    bool create = false;
                    for (int i = 0; i < entitys.Length; i++)
                    {
                        if (entitys[i].mech == null)
                        {
                            create = true;
                            break;
                        }
                    }
                }

                // _hand doubles as the "anything saved" marker. The saved ids go to the doll, to
                // the detail panel for the selected set's type, and to the doll's slot icons.
                if (_hand != null)
                {
                    mechMakerDollControl.DollMech.SetBody(_body);
                    mechMakerDollControl.DollMech.SetLegs(_leg);
                    mechMakerDollControl.DollMech.SetHands(_hand);
                    mechMakerDollControl.DollMech.SetHead(_head);

                    // The set type is looked up from the selector's current index into its sets.
                    string type = mechMakerTypeSelector.sets[mechMakerTypeSelector.m_Selected];
                    mechMakerDetailPanel.Select(type, _body, "Body");
                    mechMakerDetailPanel.Select(type, _leg, "Leg");
                    mechMakerDetailPanel.Select(type, _hand, "Hand");
                    mechMakerDetailPanel.Select(type, _head, "Head");

                    mechMakerDollControl.SetIcon("Body", _body);
                    mechMakerDollControl.SetIcon("Head", _head);
                    mechMakerDollControl.SetIcon("Hand", _hand);
                    mechMakerDollControl.SetIcon("Leg", _leg);
                }
            }
            else
            {
                // Saves the four part ids before the doll object is destroyed, so the next open
                // can rebuild the same selection.
                if (mechMakerDollControl.DollMech != null)
                {
                    _body = mechMakerDollControl.DollMech.GetBody();
                    _head = mechMakerDollControl.DollMech.GetHead();
                    _leg = mechMakerDollControl.DollMech.GetLegs();
                    _hand = mechMakerDollControl.DollMech.GetHands();
                    UnityEngine.Object.Destroy(mechMakerDollControl.DollMech.gameObject);
                }
            }

            // The camera anchor's parent capsule collider is a trigger only while the window is
            // open.
            if (CameraPosition != null )
                CameraPosition.parent.GetComponent<CapsuleCollider>().isTrigger = flag;

            // Both services must exist; if either one is missing, neither visibility is changed.
            if (GameController.Service<QuestTracking>() != null && GameController.Service<ArrowService>() != null)
            {
                GameController.Service<QuestTracking>().SetVisible(!flag);
                GameController.Service<ArrowService>().SetVisible(!flag);
            }
        }

        /// <summary>
        /// A left mouse click makes the cursor visible again. Escape closes the window on every
        /// input device; the gamepad right button also closes it.
        /// </summary>
        public void Update()
        {


            if (Input.GetMouseButtonDown(0))
                UnityEngine.Cursor.visible = true;

            if (GameController.instance.inputService.GetKeyDown(KeyCode.Escape, inputlayer))
            {
                CloseEvent();
            }
            if (GameController.instance.inputService.IsGamepad())
            {
                if (GameController.instance.inputService.RightButtonWasPressed(inputlayer))
                {
                    CloseEvent();
                }

                if(GetControl<MechMakerTabWindow>().GetSelectedTab() == 0)// crafting is the default tab
                {
                    if (GameController.instance.inputService.LeftButtonWasPressed(MechMakerWindow.inputlayer))
                    {
                        CraftEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the button ids, labels and callbacks to the context button panel created in
        /// Awake.
        /// </summary>
        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
        {
            GetControl<UIContextButtonPanel>().SetupButtons(buttons, labels, callbacks);
        }


    }
}
