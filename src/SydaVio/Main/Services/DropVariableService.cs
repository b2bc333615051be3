/*
 * Keeps a table of conditional drop rules keyed by id and checks every rule against an entity when
 * that entity drops loot. AddRecord strips null and empty strings from the filter arrays before
 * storing them, so a blank entry never acts as a filter value. OnEntityDrop then applies the
 * entity-type, biome-group, day-phase and chance tests in that order. Several rules can pass for
 * one entity, and each one that passes produces its own drop. Serialize writes the table into the
 * save hashtable, and the static Deserialize passes it back through the second constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;

namespace SydaVio.Main.Services
{
	public class DropVariableService : BaseService
	{
		/// <summary>
		/// One drop rule. A null or empty biom_group or phases accepts any value, while
		/// entity_types must match at least one entry.
		/// </summary>
		[Serializable]
		public struct sDropVariableRecord
		{
			public string drop_name;
			public string[] entity_types;
			public string[] biom_group;
			public string[] phases;
			public string id;
			public int chance;
		}

		private Dictionary<string, sDropVariableRecord> mDropDatabase = new Dictionary<string, sDropVariableRecord>();

		public DropVariableService()
		{

		}

		public DropVariableService(Dictionary < string, sDropVariableRecord> database)
        {
			mDropDatabase = database;
        }

		/// <summary>
		/// entityTypes must not be null, but the other two arrays may be. Dictionary.Add throws
		/// when the id already exists, so re-adding an id needs RemoveRecord first.
		/// </summary>
		public void AddRecord(string id, string dropName, string[] entityTypes, string[] biom_groups = null, string[] phases = null, int chance = 100)
        {
			entityTypes = entityTypes.Where(x => !string.IsNullOrEmpty(x)).ToArray();
			biom_groups = biom_groups?.Where(x => !string.IsNullOrEmpty(x)).ToArray();
			phases = phases?.Where(x => !string.IsNullOrEmpty(x)).ToArray();

			sDropVariableRecord record = new sDropVariableRecord()
			{
				biom_group = biom_groups,
				chance = chance,
				drop_name = dropName,
				entity_types = entityTypes,
				id = id,
				phases = phases
			};

			mDropDatabase.Add(id, record);
		}

		public void RemoveRecord(string id)
        {
			if (mDropDatabase.ContainsKey(id))
            {
				mDropDatabase.Remove(id);
            }
        }

		public void OnEntityDrop (GameEntity entity)
        {
			foreach (var item in mDropDatabase)
            {
				bool isListed = false;

				foreach (var v in item.Value.entity_types)
                {
					if (entity.CheckType(v))
                    {
						isListed = true;
						break;
                    }
                }

                if (!isListed)
                {
					continue;
                }

                // The biome test uses the player's room group, not the position of the dropping
                // entity.
                if (item.Value.biom_group != null && item.Value.biom_group.Length > 0 && !(item.Value.biom_group.Contains(GameController.instance.playerEntity.GetRoomGroup())))
                {
					continue;
                }

                if (item.Value.phases != null && item.Value.phases.Length > 0 && !(item.Value.phases.Contains(GameController.Service<DayTimeService>().GetCurrentPhaseName())))
                {
					continue;
                }

				if (MathfHelper.Chance(item.Value.chance))
                {
					DropHelper.DropFromEntity (entity, item.Value.drop_name);
                }
            }
        }

		/// <summary>
		/// Hashtable.Add throws if the dropvariableservice key is already present in data.
		/// </summary>
		public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			base.Serialize(directory, data, dtWorld);

			data.Add("dropvariableservice", mDropDatabase);
		}

		public static DropVariableService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			return new DropVariableService(data["dropvariableservice"] as Dictionary<string, sDropVariableRecord>);
		}

	}
}
