/*
 * Works as a dungeon entrance. On use it reports the interaction to the quest system and locks
 * itself. It then finds or registers the dungeon world keyed by its own GUID and stores the
 * current world's uuid in the profile under "uuid_to_return". Inside a fade it saves the profile
 * and switches to the dungeon world. Load clears the lock, so a reloaded entrance can be used
 * again.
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
    public class DungeonEnter : ConstructionEntity, IInteractable
    {
		private bool lockInteract = false;
        public override void Awake()
        {
            base.Awake();
        }

		bool IInteractable.IsInteractable() {
			return !lockInteract;
		}

        string IInteractable.GetInteractLabel()
        {			
			return config.GetString("interactLabel", "_DUNGEON_ENTER");
        }

		public override void Load(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.Load (storage);
			lockInteract = false;
		}

        public void OnInteract(GameEntity sourceEntity)
        {
            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("OBJECT_INTERACTED", new[] {GUID});

			lockInteract = true;

			var pair = GameController.instance.currentProfile.GetWorldManager().HaveWorld(this.GUID);

			WorldLoadInfo info;
			if (pair) {
				info = GameController.instance.currentProfile.GetWorldManager().GetByUUID (this.GUID);
			} else {
				info = GameController.instance.currentProfile.GetWorldManager ().RegisterWorld ("data/config/worlds/dungeons/"+this.config.GetString("world", "dungeon" ) + ".xml", this.GUID);
			}	

			// The return uuid is read before SwitchWorld runs, while worldLoadInfo still describes
			// the world being left; the exit reads this same key to go back.
			GameController.instance.currentProfile.storage["uuid_to_return"] = GameController.instance.worldLoadInfo.uuid;

            GameController.Service<Fader>().BlinkFade(delegate
            {
                UserProfileManager.instance.Save();
				GameController.instance.SwitchWorld(info);
            });
        }
    }
}
