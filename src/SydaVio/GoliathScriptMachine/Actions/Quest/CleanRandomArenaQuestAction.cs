/*
 * Removes every object whose GUID is listed, comma-separated, in the global-context value for
 * "arena_quest_guids" followed by the pack id. A loaded object is destroyed as an entity after its
 * PathLocker, if it has one, unlocks its path. An object that is not loaded has its stored data
 * removed instead.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	using global::GoliathScriptMachine;
	using SydaVio.Components.Nature;
	using SydaVio.Core;
	using SydaVio.Entities;
	using SydaVio.Extensions;
	using SydaVio.Extensions.Components.Inventory;
	using SydaVio.Zentevel.WorldStream.Grid;

	class CleanRandomArenaQuestAction : QuestPackNode 
	{
		public override void Do() {
			string packId = this.GetStringFromContextRecursively("pack_id");
			// For pack id "7", the key is "arena_quest_guids7". An empty value skips the loop
			// entirely.
			string g = parent_machine.globalContext["arena_quest_guids" + packId];

			if (!string.IsNullOrEmpty(g)) {
				string[] arr = g.Split(new char[]{','});

				for (int i = 0; i < arr.Length; i++) {
					this.RemoveByGUIDAction(arr[i]);
				}
			}
		}

		private void RemoveByGUIDAction(string guid) {
			// Pending stream tasks are processed synchronously before each GUID is checked, so the
			// exists and loaded checks below run after them.
			GameController.instance.streamController.ProcessTasksSync(0, 0);

			if (GameController.instance.streamController.IsGuidExists(guid)) {
				if (GameController.instance.streamController.IsGuidLoaded(guid)) {
					GameEntity entity = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();

					if (entity != null) {
						var pathLocker = entity.GetComponent<PathLocker>();
						if (pathLocker != null) {
							pathLocker.UnlockPath();
						}

						EntityFactory.Destroy(entity);
					}
				} else {
					SpaceStorage storage = GameController.instance.streamController.GetStorageByGUID(guid);
					GameController.instance.streamController.RemoveStorage(storage);
				}
			}
		}
	}
}
