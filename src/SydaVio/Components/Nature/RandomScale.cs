/*
 * Randomises an entity's scale once on first load and saves a flag so it stays fixed. When the
 * config gives no "scale", a uniform offset goes to all three axes. Separate per-axis offsets are
 * added on top of it.
 */
using System;
using System.Text;

using UnityEngine;

using SydaVio;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;

using SydaVio.Extensions;

namespace SydaVio.Components.Nature
{
	public class RandomScale : BaseComponent
    {
		bool isScaled = false;

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);

			isScaled = storage.GetBool("isScaled", false);
			if (!isScaled)
			{
				this.isScaled = true;

				// An explicit "scale" value in the config turns off all randomising.
				if (string.IsNullOrEmpty(Entity.config.GetString("scale", "")))
				{
					float simplex = gameObject.GetGameEntity().config.GetFloat("random_scale_amount", 0.1f);
					if (simplex > 0)
					{
						var scale = transform.localScale;

						// One offset goes to every axis: amount 0.1 on scale (1,1,1) gives a cube
						// size between 0.9 and 1.1.
						var simpX = UnityEngine.Random.Range(-simplex, simplex);
						scale.x += simpX;
						scale.y += simpX;
						scale.z += simpX;

						transform.localScale = scale;
					}

					// Per-axis amounts default to 0 and are then skipped; they add on top of the
					// uniform result, read back from the transform.
					float simplexX = gameObject.GetGameEntity().config.GetFloat("random_scale_amount_x", 0);
					float simplexY = gameObject.GetGameEntity().config.GetFloat("random_scale_amount_y", 0);
					float simplexZ = gameObject.GetGameEntity().config.GetFloat("random_scale_amount_z", 0);

					Vector3 localScale = transform.localScale;
					if (simplexX > 0)
					{
						localScale.x += UnityEngine.Random.Range(-simplexX, simplexX);
					}
					if (simplexY > 0)
					{
						localScale.y += UnityEngine.Random.Range(-simplexY, simplexY);
					}
					if (simplexZ > 0)
					{
						localScale.z += UnityEngine.Random.Range(-simplexZ, simplexZ);
					}
					transform.localScale = localScale;
				}
			}
		}

		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);

			storage.SetBool("isScaled", isScaled);
		}
	}
}
