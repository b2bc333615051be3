/*
 * Spawns loot for the owning entity through DropHelper after reporting the drop to
 * DropVariableService. Drop(name) passes a set name, Drop and DropSet pass no name with 1f, and
 * DropHalfSet takes the half-set path.
 */
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Main.Services;
using SydaVio.Helpers;

namespace SydaVio.Components.General
{
	class DropManagerComponent: BaseComponent
	{
		public void Drop(string name)
		{
            GameController.Service<DropVariableService>().OnEntityDrop(Entity);
			DropHelper.DropSet(Entity, name, 1f);
		}

		public void Drop()
		{
            GameController.Service<DropVariableService>().OnEntityDrop(Entity);
			DropHelper.DropSet(Entity, null, 1f);
		}

		public void DropSet()
		{
            GameController.Service<DropVariableService>().OnEntityDrop(Entity);
			DropHelper.DropSet(Entity, null, 1f);
		}

		public void DropHalfSet()
		{
            GameController.Service<DropVariableService>().OnEntityDrop(Entity);
			DropHelper.DropHalfSet(Entity, null);
		}
	}
}
