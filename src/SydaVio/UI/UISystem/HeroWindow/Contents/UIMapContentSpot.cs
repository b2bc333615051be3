/*
 * Circular area marker at a fixed world point. Setup sizes the spot sprite from the radius
 * relative to the world size, and Update places it at the stored point. The point keeps world x in
 * its x and world z in its y. IsNeedToSave returns false, unlike the base.
 */
using SydaVio.Core;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow.Contents
{
	public class UIMapContentSpot : UIMapContent
	{
        private const string spotIcon = "data/textures/icons/map_icon/spot.png";
		protected Vector2 position;
		protected Single radius;
		
        public UIMapContentSpot(Vector2 position, Single radius)
		{
			this.position = position;
			this.radius = radius;
		}

		public override void Setup(RectTransform parent, IMapInterface map)
		{
			base.Setup(parent, map);

			var sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(spotIcon);
			this.attachedImage.sprite = sprite;
           
            // Diameter as a fraction of world size, mapped to 1000 units per full world width. For
            // example, radius 50 in a 1000-wide world gives s = 0.1 and a 100x100 rect.
            var s = this.radius * 2 / GameController.instance.worldFacade.worldSize;
			this.attachedImage.rectTransform.sizeDelta = new Vector2(s * 2000f / 2f, s * 2000f / 2f);
		}

		public override void Update(IMapInterface map)
		{
			base.Update(map);
			this.attachedImage.rectTransform.anchoredPosition = map.WorldToMapWithoutRotation(this.position.x, this.position.y);
		}

		public override void Serialize(Hashtable hashtable)
		{
			base.Serialize(hashtable);
			hashtable["type"] = "SydaVio.UI.UISystem.HeroWindow.Contents.UIMapContentSpot";

            hashtable["position_x"] = this.position.x;
            hashtable["position_y"] = this.position.y;
			hashtable["radius"] = this.radius;
		}

		public static UIMapContentSpot Deserialize(Hashtable data)
		{
			// Direct unboxing needs the stored values to be boxed floats, as Serialize writes
			// them; a boxed double here throws InvalidCastException.
			var pos_x = (float)data["position_x"];
			var pos_y = (float)data["position_y"];
			var radius = (float)data["radius"];

			var content = new UIMapContentSpot(new Vector2(pos_x, pos_y), radius);

			return content;
		}

		public override UIMapContent Clone()
		{
			var content = new UIMapContentSpot(position, radius);
			content.SetId(this.id);
			content.SetLayer(this.layer);

			return content;
		}

		public override bool IsNeedToSave()
		{
			return false;
		}
	}
}
