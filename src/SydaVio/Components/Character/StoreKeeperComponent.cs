/*
 * Drives a storekeeper character whose stock refreshes every few in-game days. It saves the next
 * refresh day and whether its map marker is shown, and OnUpdate checks whether the refresh is due.
 * A refresh sets a global storage key, shows a notification card and restores the marker;
 * OnInteract removes the marker again.
 */
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using UnityEngine;
using SydaVio.Core;

namespace SydaVio.Components.Character
{
	class StoreKeeperComponent : BaseComponent
	{
		private DayTimeService dayTimeService;

		//Доп. параметры
		private int nextDayUpdate = 0;
		private bool showIcon = false; //Отображает иконку на карте

		public override void Awake()
		{
			base.Awake();
            GameController.Service<GlobalStorageService>().SetKey("b_indiana_guid", "true"); 
			dayTimeService = GameController.Service<DayTimeService>();
		}
		
		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);
			//Загрузка состояний
			nextDayUpdate = Mathf.RoundToInt(GameController.Service<DayTimeService>().currentDay + Entity.config.GetFloat("storageUpdate", 3f));
			// The computed default applies only when no saved value exists. It is the current day
			// plus storageUpdate (3 unless configured), rounded to a whole day, so day 5 gives 8.
			nextDayUpdate = storage.GetInt("nextDayUpdate", nextDayUpdate);
			// With no saved state the marker starts visible.
			showIcon = storage.GetBool("showIcon", true);

			if (showIcon)
			{
				GameController.Service<ArrowService>().AddGuid(Entity.GUID, 30f, "data/textures/icons/poi/unknown_character.png", false, 200);
			}

		}

        public void OnInteract()
        {
            GameController.Service<ArrowService>().Remove(Entity.GUID);
            showIcon = false;
        }
		
		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);
			// Сохранение состояний
			storage.SetInt("nextDayUpdate", nextDayUpdate);
			storage.SetBool("showIcon", showIcon);
		}
		
        public override void OnUpdate()
        {
            base.OnUpdate();

            // Fires only once the scheduled day is reached and only during the day phase. It then
            // reschedules from the current day, so it stays quiet until the next interval passes.
            if (dayTimeService.currentDay >= nextDayUpdate && dayTimeService.IsPhase(DayTimeService.ePhase.PHASE_DAY))
            {
                GameController.Service<GlobalStorageService>().SetKey("base_indiana_guid_reload", "false"); 
				GameController.Service<NotificationService>().ShowCard(T._("_NARRATIVE_STORAGE_UPDATE_HEADER"), T._("_NARRATIVE_STORAGE_UPDATE_DESCRIPTION"));
				showIcon = true;
				nextDayUpdate = Mathf.RoundToInt(dayTimeService.currentDay + Entity.config.GetFloat("storageUpdate", 3f));
				GameController.Service<ArrowService>().AddGuid(Entity.GUID, 30f, "data/textures/icons/poi/unknown_character.png", false, 200);
			}
        }

	}
}
