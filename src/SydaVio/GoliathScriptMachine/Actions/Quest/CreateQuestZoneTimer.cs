/*
 * Spawns a quest timer zone entity at the origin and loads it from a new storage. The storage is
 * built from the node's place, timeout, radius, dropRadius and innocentTag values, plus the pack
 * id and the timer_guid. The three numbers use culture-dependent float.Parse, so each must be
 * present and numeric.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using UnityEngine;

	class CreateQuestZoneTimer : QuestPackNode {
		public override void Do() {
			string packId = this.GetStringFromContextRecursively("pack_id");

			BaseEntity e = EntityFactory.CreateNoLoad("QuestTimerZoneEntity", Vector3.zero, false);
			e.Load(EntityFactory.CreateStorage("QuestTimerZoneEntity", Vector3.zero, new System.Collections.Hashtable {
					{"zonePlace", this.GetValueMeta("place") as string},
					{"zoneTimeout", float.Parse(this.GetValueMeta("timeout") as string)},
					{"zoneRadius", float.Parse(this.GetValueMeta("radius") as string)},
					{"zoneDropRadius", float.Parse(this.GetValueMeta("dropRadius") as string)},
					{"packId", packId},
					{"innocentTag", this.GetValueMeta("innocentTag") as string}
				}, this.GetValueMeta("timer_guid") as string));
		}
	}
}
