/*
 * Brings up every gameplay service in one Tick. A fixed list of service types is either restored
 * from save data or registered fresh, depending only on whether the world save holds player data.
 * Then a set of scene-bound UI and helper components is added on both paths. The type list is
 * passed in the order written.
 */
using System;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Achievements;
using SydaVio.Entities.Drop;
using SydaVio.Services.Craft;
using SydaVio.DialogueSystem;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.Main.Services;
using SydaVio.UI;
using SydaVio.UI.InGame;
using SydaVio.UI.InGame.Character;
using SydaVio.Services.Money;
using SydaVio.Main.Services.Blood;
using SydaVio.UI.Narrative;
using SydaVio.Services.DropSequence;
using SydaVio.Services.Encounters;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Main.Services.NPCConditionService;
using SydaVio.Main.Achievements;
using SydaVio.Main.QuestSystem;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadServices : BaseLoaderTask
    {
        public override int Tick()
        {
            // Adding a type here puts it under both the restore path and the fresh-start path.
            Type[] serviceTypes = new Type[]
            {
                typeof(AchievementService),typeof(DamageEffectService),
                typeof(LevelNotificationService),
                typeof(BodySensorService),
                typeof(WindService),
                typeof(GlobalStorageService),
                typeof(GlobalPerkService),
                typeof(CharacterTaskService),
                typeof(SteamAchievementService),
                typeof(LevelService),
                typeof(GlobalObjectService),
                typeof(GridServiceManager),
                typeof(GDSRunningService),
                typeof(DropSequenceService),
                typeof(EncounterService),
                typeof(DayTimeService),
				typeof(LightController),
				typeof(DropManager),
				typeof(CraftService),
				typeof(DialoguesService),
				typeof(NotificationService),
				typeof(QuestNotificationService),
				typeof(QuestTracking),
				typeof(SydaVio.QuestSystem.QuestSystem),
				typeof(UIQuestsWindow),
				typeof(SpellSystemService),
				typeof(ReputationService),
				typeof(StepService),
				typeof(DebugKeyboardService),
				typeof(InventoryService),
                typeof(TeleportDebugService),
                typeof(MechDetailService),
                typeof(UIWindowServices),
                typeof(SydaVio.Main.Services.NPCConditionService.NPCConditionService),
                typeof(TextOverCharacterService),
                typeof(GridService),
                typeof(Fader),
                typeof(HighlightRendererService),
                typeof(MusicService),
                typeof(SydaVio.Components.Character.RageCollector),
                typeof(WeatherService),
                typeof(BossHealthManager),
                typeof(DropVariableService),
                typeof(LUTService),
                typeof(TutorialService),
                typeof(SydaVio.Main.Services.NavService.NavService),
                typeof(ArrowService),
                typeof(BuildingService),
                typeof(PathLockerService),
                typeof(QuestStoryManager),
                typeof(QuestStoryRunner),
                typeof(TargetListService),
                typeof(WorldPlaceManager),
                typeof(WorldShelterManager),
                typeof(TransparentForwardService),
                typeof(MoneyService),
                typeof(WeaponModifierService),
                typeof(FXService),
                typeof(BloodService),
                typeof(PetTeleportingService),
                typeof(IntercomService),
                typeof(TutorialHelperService),
                typeof(TutorialNarrativeService),
                typeof(SydaVio.Services.Base.PlayerBaseManager),
                typeof(PlayerBaseService),

                typeof(QuestAttentionService),
                typeof(AutoSaveService),
                typeof(CutSceneService)
            };
	
            // With player data, services are restored from the current profile directory
            // (GetDirectory(-1)) together with both the player data and the world data. Without
            // player data, they are registered from scratch.
            if(GameController.instance.worldSaveData.playerData != null)
            {
                GameController.instance.serviceManager.Deserialize(GameController.instance.currentProfile.GetDirectory(-1), GameController.instance.worldSaveData.playerData, GameController.instance.worldSaveData.worldData, serviceTypes);
            }
            else
            {
                GameController.instance.serviceManager.RegisterServices(serviceTypes);
            }

            // These components are attached to scene objects found by name, so UIMouseUnderLabel,
            // HealthCards, UICharacterPanel, UIFloatingDamage and UIRageBar must exist.
            // GameObject.Find returns null for a missing name, and AddComponent on that null
            // fails.
            GameController.instance.serviceManager.AddService(GameObject.Find("UIMouseUnderLabel").AddComponent<UIMouseUnderLabel>());
            GameController.instance.serviceManager.AddService(GameObject.Find("HealthCards").AddComponent<UIHealthCardManager>());
            GameController.instance.serviceManager.AddService(GameObject.Find("UICharacterPanel").AddComponent<UICharacterPanel>());
			// CursorTarget is placed on GameController's own GameObject.
			GameController.instance.serviceManager.AddService(GameController.instance.gameObject.AddComponent<CursorTarget>());
			GameController.instance.serviceManager.AddService(GameObject.Find("UIFloatingDamage").AddComponent<SydaVio.UI.FloatDamage.FloatDamageController>());
			// DecalService and AiIconService each get a new GameObject of their own rather than a
			// scene object.
			GameController.instance.serviceManager.AddService(new GameObject("DecalService").AddComponent<DecalService>());
            GameController.instance.serviceManager.AddService(new GameObject("iconService").AddComponent<AiIconService>());
			GameController.instance.serviceManager.AddService(GameObject.Find("UIRageBar").AddComponent<UIRageBar>());
			return 100;
        }
    }
}
