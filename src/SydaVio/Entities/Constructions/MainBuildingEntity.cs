/*
 * Base headquarters whose saved level gates its interaction. At level 0, interaction only repairs
 * it, and only once the quest tagged "122_homemade_4" is completed. Above 0, it opens the base
 * window on the main building when the inventory holds an upgrade item, otherwise the global map.
 * BaseUpgrade raises the player base level, unlocks a world slot listed in worldunlock.xml for the
 * new level and raises a quest event.
 */
using SydaVio.Main.Components.Character.Interfaces;
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.Services.Base;
using SydaVio.UI.UISystem.BaseWindow;
using SydaVio.UI.UISystem.GlobalMap;
using SydaVio.Extensions;
using SydaVio.Profile;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Entities;

namespace SydaVio.Entities.Constructions
{
    public class MainBuildingEntity:EnviromentEntity, ILevelInterface
    {
        /// <summary>
        /// The building's own level, stored under "level"; it is separate from the base level kept
        /// by PlayerBaseService.
        /// </summary>
        private int level = 0;

        public override void OnInteract()
        {            
            base.OnInteract();
            var quest = GameController.Service<QuestSystem.QuestSystem>().GetQuestByTag("122_homemade_4");

            if (level == 0) {

			// Only the completed-quest case changes state; with the quest missing or not
			// completed, a level-0 building does nothing beyond the base interaction.
			if (quest != null && quest.GetStatus() == QuestSystem.Quests.eQuestStatus.COMPLETED)
            {
                level++;
                GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("TUTORIAL_REPAIRPORTAL");

                GetComponent<Components.Nature.EnviromentStateComponent>().OnStateEvent("OnUpgrade");

				transform.AudioPostEvent("Play_MainBuilding_OnLoad");
                return;
            }

			} else {
				AudioHelper.PostEvent ("Play_UsePortal");

				bool hasMainUpgraders = false;
				// Scans the "inventory" grid for any item tagged "mainupgrade" with a positive
				// count, skipping empty cells; the first match ends the scan.
				var items = GameController.Service<Extensions.Components.Inventory.InventoryService> ().grids ["inventory"].GetItems ();
				foreach (var item in items) {
					if (item == null) {
						continue;
					}
					if (item.Tag == "mainupgrade" && item.Count > 0) {
						hasMainUpgraders = true;
						break;
					}
				}

				if (hasMainUpgraders) {
					GameController.Service<UIWindowServices> ().GetWindowByName ("ui-base-window").SetActive (true);
					GameController.Service<UIWindowServices> ().GetWindowByName ("ui-base-window").GetControl<UIBuildingList> ().SetupItems (GameController.Service<PlayerBaseManager> ().GetAvailableBuildings (false));
					GameController.Service<UIWindowServices> ().GetWindowByName ("ui-base-window").GetControl<UIBuildingList> ().SelectItem ("mainbuilding");
				} else {
					GameController.Service<UIWindowServices>().GetWindow<UIGlobalMap>().SetActive(true);
				}
			}
        }


        public void OnBaseBuild()
        {
            GameController.Service<PlayerBaseService>().SetBaseLevel(1);            
            GameController.Service<UIWindowServices>().GetWindow<UIBaseWindow>().GetControl<UIBuildingList>().Refresh();
        }

        public void BaseUpgrade()
        {   
            GameController.Service<FXService>().AttachEffects(this.gameObject, "data/config/FX/fxEffects", new string[] { "FXMainBuildingEnergyUPEffect" });
            GameController.Service<FXService>().DeattachEffects(this.gameObject, "data/config/FX/fxEffects", new string[] { "FXMainBuildingEnergyUPEffect" });            

            // The level is read, incremented and written back, so each call raises it by one; for
            // example, level 2 becomes 3 and section "base_3" is looked up.
            var currentLevel = GameController.Service<PlayerBaseService>().GetBaseLevel();
            currentLevel++;                        
            GameController.Service<PlayerBaseService>().SetBaseLevel(currentLevel);            

            var xml = XmlConfigDatabase.GetConfigAccessor("data/config/worldunlock.xml");
            var section = xml.GetSection("base_" + currentLevel.ToString());

			if (section != null) {
				var unl = section.GetString ("unlock", "");

				// The unlock value has the form "world-slot", so "4-2" unlocks slot 2 of world 4;
				// a missing section skips the unlock and the card.
				var parts = unl.Split (new char[]{ '-' });

				var world = int.Parse (parts [0]);
				var slot = int.Parse (parts [1]);

				UserProfileManager.GetInstance ().GetCurrentProfile ().UnlockWorld (world, slot, true);

				GameController.Service<NotificationService> ().ShowCard ("_NARRATIVE_WORLD_UNLOCK_HEADER", "_NARRATIVE_WORLD_UNLOCK_DESCRIPTION");
			}

            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("MAINBUILDING_UPGRADE");
        }

        public int GetLevel()
        {
            return level;
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetInt("level", level);
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            level = storage.GetInt("level", 0);
			// A building that is already repaired replays its load sound, which OnUnload pairs
			// with the unload sound.
			if (this.level > 0) {
				transform.AudioPostEvent ("Play_MainBuilding_OnLoad");
			}
        }

        public override void OnUnload() {
            base.OnUnload();
			transform.AudioPostEvent ("Play_MainBuilding_OnUnLoad");
        }
    }
}
