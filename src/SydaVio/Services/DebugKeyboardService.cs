/*
 * Debug hotkeys polled each frame, active only while MegaConsole is enabled. Update checks every
 * key independently, so several actions can fire in one frame. It then calls BuildDebugMech, which
 * turns numpad keys plus the control modifiers into a row and column of the lines table and
 * rebuilds player slot 1 from that entry.
 */
using SydaVio.Core;
using SydaVio.Main.Helpers;
using SydaVio.Entities.Camera;
using SydaVio.Components.Character;
using UnityEngine;
using SydaVio.Libs.Input;
using System;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.QuestSystem;

namespace SydaVio.Services
{
    public class DebugKeyboardService : BaseService
    {
        /// <summary>
        /// Returning true puts this service on the manager's per-frame update list.
        /// </summary>
        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            // With the console off no hotkey, the mech builder included, does anything.
            if (!MegaConsole.enabled)
                return;

            if(Input.GetKeyDown(KeyCode.O))
            {
                var uiWindow = GameObject.Find("UI").transform.FindChild("Canvas").GetComponent<CanvasGroup>();
                // Toggles the UI canvas: an alpha within 0.001 of zero counts as hidden and
                // becomes 1, and any other value becomes 0.
                uiWindow.alpha = Math.Abs(uiWindow.alpha) < 0.001f ? 1 : 0;
            }

            if (Input.GetKeyDown(KeyCode.F11))
            {
                var client = GameObject.FindObjectOfType<GoliathClient>();
                client.enabled = !client.enabled;
            }

            if (Input.GetKeyDown(KeyCode.Y))
            {
                ConfigDatabase.instance.ReloadDatabase("data/config");
                Debug.Log("Database reloaded!");

            }

            // F1 to F4 each create a slot for one of the four base mech names that also head the
            // rows of lines.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateSlot("WoodMech_1");
            }
            if (Input.GetKeyDown(KeyCode.F2))
            {
                GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateSlot("IronMech_1");
            }
            if (Input.GetKeyDown(KeyCode.F3))
            {
                GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateSlot("StoneMech_1");
            }
            if (Input.GetKeyDown(KeyCode.F4))
            {
                GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateSlot("CrystalMech");
            }

            if (Input.GetKeyDown(KeyCode.F8))
            {
                GameController.Service<Extensions.Components.Inventory.InventoryService>().AddItem("power_crystal", 5, null, "inventory");
            }

            if (Input.GetKeyDown(KeyCode.F9))
            {
                CameraEntity.current.SetAnimation(new Entities.Camera.CameraAnimations.CameraLoadAnimation());
            }

            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                GameController.Pause(!GameController.isPaused);
            }

            if (Input.GetKeyDown(KeyCode.N))
            {

                // N alone teleports the player to the tracked quest position; held with Left Alt
                // it completes the current objective instead.
                if (!Input.GetKey(KeyCode.LeftAlt))
                {
                    var pos = GameController.Service<QuestTracking>().GetCurrentTrackingPosition(true);
                    GameController.instance.playerEntity.Teleport(pos);
                }
                else
                {
                    GameController.Service<QuestSystem.QuestSystem>().CompleteCurrentObjectiveCheat();
                }
            }

            if (Input.GetKeyDown(KeyCode.K))
            {
                // Each of the three names has its Base subset unlocked and marked fully opened
                // before it is completed.
                foreach (var name in new[] { "Stone", "Iron", "Crystal" })
                {
                    var sub = GameController.Service<CharacterTaskService>().GetSubSetByName(name, "Base");
                    sub.isFullyOpened = true;
                    sub.isLocked = false;
                    GameController.Service<CharacterTaskService>().CompleteBaseSubSet(name);
                }
            }

            // Runs every frame and does nothing unless a numpad key went down.
            BuildDebugMech();
        }

        /// <summary>
        /// In each row, index 0 is the base mech given to CreateEmptyMech and later indices are
        /// passed to SetAll. Rows 0 and 1 hold entries 1 to 5, and rows 2 and 3 hold entries 1 to
        /// 4.
        /// </summary>
        string[][] lines = new string[][]
        {
            new string[]
            {
                "WoodMech_1",
                "Coal",
                "Fortified",
                "Sniper",
                "Demoman",
                "Spiked",
            },
            new string[]
            {
                "StoneMech_1",
                "Bombardier",
                "Toxic",
                "Ice",
                "Spec",
                "Knight",
            },
            new string[]
            {
                "IronMech_1",
                "Armor",
                "Berserker",
                "Rubaka",
                "Tank",
            },
            new string[]
            {
                "CrystalMech",
                "Base",
                "Magician",
                "Nightmare",
                "Superhero",
            },
        };

        
        /// <summary>
        /// Without Right Control, numpad 1-3, 4-6 and 7-9 pick columns 1-3 of rows 0, 1 and 2; with
        /// Right Control, numpad 1-4 pick columns 1-4 of row 3.
        /// </summary>
        public void BuildDebugMech()
        {
            // -1 means no key chose a mech this frame.
            int linePos = -1;
            int mechPos = -1;

            if (Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKeyDown(KeyCode.Keypad1))
                {
                    linePos = 3;
                    mechPos = 1;
                }
                if (Input.GetKeyDown(KeyCode.Keypad2))
                {
                    linePos = 3;
                    mechPos = 2;
                }
                if (Input.GetKeyDown(KeyCode.Keypad3))
                {
                    linePos = 3;
                    mechPos = 3;
                }
                if (Input.GetKeyDown(KeyCode.Keypad4))
                {
                    linePos = 3;
                    mechPos = 4;
                }
            }
            else
            {
                // If several numpad keys go down in one frame, the last one checked wins.
                if (Input.GetKeyDown(KeyCode.Keypad1))
                {
                    linePos = 0;
                    mechPos = 1;
                }
                if (Input.GetKeyDown(KeyCode.Keypad2))
                {
                    linePos = 0;
                    mechPos = 2;
                }
                if (Input.GetKeyDown(KeyCode.Keypad3))
                {
                    linePos = 0;
                    mechPos = 3;
                }
                if (Input.GetKeyDown(KeyCode.Keypad4))
                {
                    linePos = 1;
                    mechPos = 1;
                }
                if (Input.GetKeyDown(KeyCode.Keypad5))
                {
                    linePos = 1;
                    mechPos = 2;
                }
                if (Input.GetKeyDown(KeyCode.Keypad6))
                {
                    linePos = 1;
                    mechPos = 3;
                }
                if (Input.GetKeyDown(KeyCode.Keypad7))
                {
                    linePos = 2;
                    mechPos = 1;
                }
                if (Input.GetKeyDown(KeyCode.Keypad8))
                {
                    linePos = 2;
                    mechPos = 2;
                }
                if (Input.GetKeyDown(KeyCode.Keypad9))
                {
                    linePos = 2;
                    mechPos = 3;
                }
            }

            if (Input.GetKey(KeyCode.LeftControl))
            {
                // Left Control shifts the column by three: with numpad 5 that gives row 1, column
                // 5, "Knight". With no numpad key mechPos becomes 2, but linePos stays -1 so
                // nothing is built.
                mechPos += 3;
            }

            // Shifted columns past a row's end are ignored: row 2 has five entries, so Left
            // Control with numpad 8 (column 5) builds nothing.
            if (linePos > -1 && mechPos > -1 && linePos < 4 && mechPos < lines[linePos].Length)
            {
                // A mech already in slot 1 is deselected and removed before the new one is
                // created.
                if (GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(1) != null)
                {
                    GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(1).OnDeselectCharacter(false);
                    GameController.instance.playerEntity.GetComponent<PlayerManager>().Remove(1, true);
                }
                // Built in steps: an empty mech of the row's base type, SetAll with the chosen
                // entry, a character created from that doll, and finally slot 1 selected.
                var mechMaker = GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateEmptyMech(lines[linePos][0])
                    .GetComponent<MechMakerComponent>();
                mechMaker.SetAll(lines[linePos][mechPos]);
                GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateFromDoll(mechMaker.gameObject);
                GameController.instance.playerEntity.GetComponent<PlayerManager>().Select(1);
            }
        }
    }
}
