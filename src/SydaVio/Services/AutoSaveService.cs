/*
 * Autosaves the world into rotating numbered slot directories. Reaching the dark-night day phase
 * sets a pending request, and other code can set forceRequestSave. Update looks at these requests
 * only once every ten seconds. CheckSave skips the save while the input layer check fails or the
 * player is in battle, leaving the request pending. AutoSave writes the world, shifts the existing
 * slots up one number, copies directory -1 into slot 1, clears both requests and fades in a
 * notice. A console page lists the profile's save slots and can load any of them.
 */
using System.IO;
using SydaVio.Libs;
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Core;

using SydaVio.Components.ControlSystem;

using SydaVio.Extensions.Components.Inventory;

using SydaVio.Entities.Constructions;
using SydaVio.Entities;
using SydaVio.QuestSystem;
using SydaVio.Entities.Enemies;
using SydaVio.Profile;
using UnityEngine.UI;
using SydaVio.Main.Helpers;
using SydaVio.Main.Services;
using SydaVio.Helpers;
using Assets.Scripts.IngameMenu;

namespace SydaVio.Services
{
    public class AutoSaveService : BaseService
    {
        /// <summary>
        /// Slots 1 to 5 are kept, and the contents of slot 5 are discarded on each rotation.
        /// </summary>
        public const int max_slots = 5;

        private const bool phaseMode = true;

        private Text autoSaveText;

        private float maxUpdateTimeout = 10.0f;
        private float updateTimeout = 10.0f;

        private double previousSaveTime = 0;

        private int autoSaveSeconds = 30;

        private bool needSave = false;

        public bool forceRequestSave = false;

        public AutoSaveService()
        {
            MegaConsole.AddFunc("Save slots", DrawConsoleGUI);
        }

        public int DrawConsoleGUI()
        {
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(150) });
            
            UserProfile.sSlotData[] slots = GameController.instance.currentProfile.GetSaveSlots();

            foreach (UserProfile.sSlotData slot in slots)
            {
                if (GUILayout.Button(slot.GetDebugString()))
				{ 
                    // The slot is preloaded and the load callback registered before LoadScene
                    // starts, so the callback is in place when the "game" scene finishes loading.
                    // The callback builds a fresh GameController and loads the slot's world from
                    // the current profile.
                    GameController.instance.currentProfile.PreloadSlot(slot.slotIndex);

                    Preloader.instance.SetLevelLoadedCallback(delegate
                    {
                        string wu = slot.worldGuid;
                        GameObject controller = new GameObject("GameController");
                        GameController gameController = controller.AddComponent<GameController>();
                        UserProfile profile = UserProfileManager.instance.GetCurrentProfile();
                        WorldLoadInfo wi = profile.GetWorldManager().GetByUUID(wu);
                        gameController.LoadWorld(profile, wi);
                    });

                    AudioHelper.SetSwitch("Music", "loading");
                    Preloader.instance.LoadScene("game");
                }
                    
            }
            
            GUILayout.EndVertical();

            return 0;
        }

        #region start sequence

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            // Needs an AutoSaveText object with a Text component at service start. A fully
            // transparent colour keeps the notice invisible until the first save.
            autoSaveText = GameObject.Find("AutoSaveText").GetComponent<Text>();

            autoSaveText.canvasRenderer.SetColor(new Color(0,0,0,0));

            GlobalEvents.AttachToEvent(DayTimeService.CHANGE_PHASE_KEY, this.OnPhaseChanged);
        }

        private void OnPhaseChanged(string event_name, object[] param)
        {
            // Expects the phase as the first event parameter. Only PHASE_DARK_NIGHT sets the
            // request; other phases leave it as it was.
            DayTimeService.ePhase phase = (DayTimeService.ePhase)param[0];

            if(phase == DayTimeService.ePhase.PHASE_DARK_NIGHT)
            {
                needSave = true;
            }
        }

        #endregion

        #region update

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            // This countdown, reset to maxUpdateTimeout (10), means the save requests are checked
            // about once every ten seconds of frame time rather than every frame.
            updateTimeout -= Time.deltaTime;
            if(updateTimeout < 0)
            {
                updateTimeout = maxUpdateTimeout;

                if (needSave || forceRequestSave)
                {
                    CheckSave();
                }
            }
        }

        #endregion

        public void CheckSave()
        {
            // Returns without clearing either request, so a blocked save is retried at the next
            // ten-second check.
            if (!GameController.instance.inputService.CheckLayer())
                return;
            if (GameController.instance.playerEntity.IsInBattle())
                return;

            AutoSave();
        }

        public void AutoSave()
        {
            GameController.instance.SaveWorld();

            // Runs from the top down: for i from 5 to 2, slot i is deleted and slot i-1 is moved
            // into its place. With all five slots present, old slot 5 is lost, 4 becomes 5, and so
            // on down to 1 becoming 2, which frees slot 1. Missing slots just leave gaps.
            for (int i = max_slots; i > 1; --i)
            {
                string directory = GameController.instance.currentProfile.GetDirectory(i);

                if(Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }

                if(Directory.Exists(GameController.instance.currentProfile.GetDirectory(i - 1)))
                {
                    Directory.Move(GameController.instance.currentProfile.GetDirectory(i - 1), directory);
                }
                
            }

            // Fills the freed slot 1 with a recursive copy of the directory for index -1; this
            // runs after SaveWorld.
            FSHelper.DirectoryCopy(GameController.instance.currentProfile.GetDirectory(-1), GameController.instance.currentProfile.GetDirectory(1), true);

            needSave = false;

            // Shows the notice in opaque white, then fades its alpha to zero over 5 seconds.
            autoSaveText.canvasRenderer.SetColor(Color.white);
            autoSaveText.CrossFadeAlpha(0, 5, false);

            forceRequestSave = false;
        }

        
    }
}
