/*
 * Saves an "alreadyLoaded" flag with the totem and passes the skull's "OnSkullDestroyed" message
 * on as an entity event carrying this totem's GUID.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Main;
using SydaVio.Extensions;

namespace SydaVio.Components.Nature
{
	public class TrollTotemComponent : BaseComponent
	{
		public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.OnLoad(storage);
		}

		public override void OnSave(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.OnSave(storage);

			// Set on every save; nothing in this class reads it back.
			storage.SetBool("alreadyLoaded", true);
		}

		public void OnSkullDestroyed()
		{
			gameObject.SendEvent("OnSkullDestroyed", Entity.GUID);
		}
	}
}
