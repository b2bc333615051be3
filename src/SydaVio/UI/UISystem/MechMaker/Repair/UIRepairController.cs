/*
 * Runs the repair tab. It listens for the repair selector's change event, turns the index into one
 * of the player's garbage slots, shows that entity's parts and price, and builds a preview mech
 * under the doll position from the entity's part ids. Repair pays through UIRepairPrice.Decrease
 * and repairs the entity. It then either refreshes the selector, whose event selects and rebuilds
 * a preview again, or shows the "closed" overlay once no garbage slots remain. The context buttons
 * offer Repair only while the price control reports that repair is available.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using System;
using UnityEngine;

namespace SydaVio.UI.UISystem.MechMaker.Repair
{
    public class UIRepairController : UIControl
    {
        /// <summary>
        /// Stays null until a mech is selected and is cleared again after the last garbage slot is
        /// repaired; gamepad repair checks it.
        /// </summary>
        private CharacterEntity selectedEntity;

        /// <summary>
        /// At most one preview mech exists at a time. It is destroyed before a rebuild, on
        /// OnDeactivateTab, on Repair and when the tab is deactivated.
        /// </summary>
        private GameObject DollMech;

        private Transform closedTransform;


        public override void Awake()
        {
            base.Awake();

            // The child named "closed" is the overlay shown when there is nothing to repair.
            closedTransform = transform.FindChild("closed");

            // The selector sends the slot index as the first event argument.
            GlobalEvents.AttachToEvent(UIRepairSelector.EVENT_MECH_SELECTOR_CHANGED, (s, objects) =>
            {
                SelectMech((int)objects[0]);
            });
        }

        /// <summary>
        /// An index outside the garbage slot list is ignored; for example, index 2 with two slots
        /// changes nothing.
        /// </summary>
        public void SelectMech(int idx)
        {
            CharacterEntity[] garbageSlots = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetGarbageSlots();
            if (idx > -1 && idx < garbageSlots.Length)
            {
                SelectMech(garbageSlots[idx]);
            }
        }
        public void SelectMech(CharacterEntity entity)
        {
            selectedEntity = entity;

            GetControl<UIRepairMechInfo>().SetMech(entity);
            GetControl<Main.UI.UISystem.MechMaker.Repair.UIRepairPrice>().SetMech(entity);
            MechMakerComponent component = entity.GetComponent<MechMakerComponent>();

            if (DollMech != null)
            {
                Destroy(DollMech);
            }
            // The entity's mech type string is turned into a mech name through the doll control's
            // table. The new preview is placed at the doll position with zero local offset and no
            // rotation.
            DollMech = GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateEmptyMech(GetControl<MechMakerDollControl>().type_toMechName[entity.GetMechType()], true);
            DollMech.transform.parent = GetControl<MechMakerDollControl>().DollPosition;
            DollMech.transform.localPosition = Vector3.zero;
            DollMech.transform.localRotation = Quaternion.identity;

            // The preview copies the selected entity's four part ids from its MechMakerComponent.
            DollMech.SetHead(component.GetHead());
            DollMech.SetBody(component.GetBody());
            DollMech.SetHands(component.GetHands());
            DollMech.SetLegs(component.GetLegs());

            UpdateContextButtons();
        }

        public void OnDeactivateTab()
        {
            if (DollMech != null)
            {
                Destroy(DollMech);
            }
        }

        /// <summary>
        /// With no garbage slots, or with repair not available, only Close is offered; otherwise
        /// Repair comes before Close.
        /// </summary>
        void UpdateContextButtons()
        {
            if (GameController.instance.playerEntity.GetComponent<PlayerManager>().GetGarbageSlots().Length == 0)
            {
                SetupContextButtons(
                    new string[] { "2" },
                    new string[] { "_MENU_CLOSE" },
                    new UIContextButtonPanel.ContextButtonDelegate[] { Close });
            }
            else
            {
                if (GetControl<Main.UI.UISystem.MechMaker.Repair.UIRepairPrice>().IsAvailable())
                {
                    SetupContextButtons(
                        new string[] { "4", "2" },
                        new string[] { "_MENU_REPAIRING", "_MENU_CLOSE" },
                        new UIContextButtonPanel.ContextButtonDelegate[] { Repair, Close });
                }
                else
                {
                    SetupContextButtons(
                        new string[] { "2" },
                        new string[] { "_MENU_CLOSE" },
                        new UIContextButtonPanel.ContextButtonDelegate[] { Close });
                }
            }
        }

        /// <summary>
        /// Gamepad left button repairs only when a mech is selected and the price control reports
        /// that repair is available.
        /// </summary>
        public void Update()
        {
            if(GameController.instance.inputService.IsGamepad())
                if (GameController.instance.inputService.LeftButtonWasPressed(MechMakerWindow.inputlayer))
                {
                    if (selectedEntity != null)
                    {
                        if (GetControl<Main.UI.UISystem.MechMaker.Repair.UIRepairPrice>().IsAvailable())
                        {
                            Repair();
                        }
                    }
                }
        }

        /// <summary>
        /// After a repair with slots left, UpdateSlots() runs with its default -1, which the
        /// selector clamps to 0. Its event then selects slot 0 and rebuilds the preview that was
        /// just destroyed.
        /// </summary>
        public void Repair()
        {
            GetControl<Main.UI.UISystem.MechMaker.Repair.UIRepairPrice>().Decrease();
            if (selectedEntity != null)
            {
                AudioHelper.PostEvent("Play_Mechmaker_Craft");
                selectedEntity.Repair();
            }
            if (DollMech != null)
            {
                UnityEngine.Object.Destroy(DollMech);
            }
            if (GameController.instance.playerEntity.GetComponent<PlayerManager>().GetGarbageSlots().Length != 0)
            {
                GetControl<UISystem.MechMaker.Repair.UIRepairSelector>().UpdateSlots();
            }
            else
            {
                selectedEntity = null;
                closedTransform.gameObject.SetActive(true);
            }
            UpdateContextButtons();
        }

        public void Close()
        {
            mainWindow.SetActive(false);
        }

        /// <summary>
        /// Looks for the panel named "content-buttons"; if it is not found, the buttons are left as
        /// they are.
        /// </summary>
        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
        {
            UIContextButtonPanel control = GetControl<UIContextButtonPanel>("content-buttons");
            if (control != null)
            {
                control.SetupButtons(buttons, labels, callbacks);
            }
        }

        /// <summary>
        /// The "closed" overlay follows whether any garbage slots exist, whatever the flag is; the
        /// buttons are rebuilt only on activation.
        /// </summary>
        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            bool available = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetGarbageSlots().Length != 0;

            closedTransform.gameObject.SetActive(!available);

            if (!flag)
            {
                if (DollMech != null)
                {
                    Destroy(DollMech);
                }
            }
            if (flag)
            {
                UpdateContextButtons();
            }
        }
    }
}
