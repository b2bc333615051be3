/*
 * Gives an entity a random turn about the vertical axis, 0 to 360 degrees, the first time it loads
 * and saves a flag so that the turn is not rolled again.
 */
using System;

using UnityEngine;

using SydaVio;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
	public class RandomRotation : BaseComponent
    {
		bool isRotated=false;

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);

			bool isRotated = storage.GetBool("random_rotated", false);
			if (!isRotated)
			{
				this.isRotated = true;

				// Only an entity with no rotation at all is turned, so a rotation already set, or
				// one rolled earlier, is kept.
				if (transform.rotation.eulerAngles == Vector3.zero)
				{
					transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
				}
			}
		}

		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);

			storage.SetBool("random_rotated", isRotated);
		}
	}
}
