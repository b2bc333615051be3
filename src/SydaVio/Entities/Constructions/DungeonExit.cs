/*
 * Counterpart to the dungeon entrance. On use it reports to the quest system and locks itself. It
 * then reads "uuid_to_return" from the profile and, if the world manager knows that world,
 * switches to it inside a fade. Load clears the lock.
 */
#region

using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Profile;
using SydaVio.QuestSystem;

#endregion

namespace SydaVio.Entities.Constructions
{
	public class DungeonExit : ConstructionEntity, IInteractable
	{
		private bool lockInteract = false;
		public override void Awake()
		{
			base.Awake();
		}

		bool IInteractable.IsInteractable() {
			return !lockInteract;
		}

		public override void Load(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.Load (storage);
			lockInteract = false;
		}

		string IInteractable.GetInteractLabel()
		{			
			return config.GetString("interactLabel", "_DUNGEON_EXIT");
		}

		public void OnInteract(GameEntity sourceEntity)
		{
			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("OBJECT_INTERACTED", new[] {GUID});


			lockInteract = true;

			var uuidToReturn = (string)GameController.instance.currentProfile.storage["uuid_to_return"];

			// With no stored uuid or an unknown world, nothing switches, but the lock stays set
			// until the next Load.
			if (!string.IsNullOrEmpty (uuidToReturn) && GameController.instance.currentProfile.GetWorldManager ().HaveWorld (uuidToReturn)) {		
				var info = GameController.instance.currentProfile.GetWorldManager().GetByUUID (uuidToReturn);

				GameController.Service<Fader>().BlinkFade(delegate
					{				
						GameController.instance.SwitchWorld(info);
					});
			}
		}
	}
}
