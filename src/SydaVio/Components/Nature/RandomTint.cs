/*
 * Tints an entity's renderers with a random colour that is rolled once and then saved. On the
 * first load each channel is scaled down from white, and later loads restore the stored colour.
 * The colour is written into "_TintColor" on every load, because material changes are not saved.
 */
using System;
using System.Linq;

using UnityEngine;

using SydaVio;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;

using SydaVio.Extensions;

namespace SydaVio.Components.Nature
{
	public class RandomTint : BaseComponent
    {
		bool isTinted = false;
		Vector3 color;

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);

			isTinted = storage.GetBool("isTinted", false);
			color = storage.GetVector3("color");
			if (!isTinted)
			{
				this.isTinted = true;

				color = Vector3.one;

				float f = gameObject.GetGameEntity().config.GetFloat("random_tint_amount", 0.1f);
				// Each channel falls in [1 - f, 1]; with the default f of 0.1 that is 0.9–1.0, so
				// the tint can only darken.
				color.x = color.x * UnityEngine.Random.Range(1 - f, 1);
				color.y = color.y * UnityEngine.Random.Range(1 - f, 1);
				color.z = color.z * UnityEngine.Random.Range(1 - f, 1);
			}

			transform.GetComponentsInChildren<Renderer>(true).ToList().ForEach(x =>
			{
				// Reading .material gives the renderer its own copy, so setting the colour on it
				// leaves other objects that share the material unchanged.
				x.sharedMaterial = x.material;
				x.sharedMaterial.SetColor("_TintColor", new Color(color.x, color.y, color.z, 1));
			});
		}

		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);

			storage.SetBool("isTinted", isTinted);
			storage.SetVector3("color", color);
		}
	}
}
