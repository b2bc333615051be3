/*
 * Player marker built from two images: a background sprite that turns with the player's yaw and a
 * child icon held upright. Update places the marker at the player's world x and z, rotates the
 * background, and sets its scale to 0.5 on the minimap or 1 elsewhere, divided by the map scale.
 * Deserialize creates a fresh instance, and Clone copies only the id and layer.
 */
using System;
using System.Collections;
using SydaVio.Core;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow.Contents
{
	public class UIMapContentPlayerIcon: UIMapContent
	{
		public const String iconPath = "data/textures/icons/map_icon/Scaled/gg/gg_icon.png";
		public const String backPath = "data/textures/icons/map_icon/Scaled/gg/fon.png";

		private Image childImage;


		public override void Setup(RectTransform parent, IMapInterface map)
		{
			base.Setup(parent, map);

			var sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(backPath);
            this.attachedImage.sprite = sprite;
            this.attachedImage.rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);
			
			if (this.isMinimap)
			{
				this.attachedImage.rectTransform.localScale = Vector3.one*0.5f;

			}

			var obj = new GameObject("icon", typeof(RectTransform), typeof(Image));
			obj.layer = LayerMask.NameToLayer("UI");
			this.childImage = obj.GetComponent<Image>();
			// The icon is parented to the background so it follows its position and scale; Update
			// resets its world rotation.
			this.childImage.rectTransform.SetParent(this.attachedImage.rectTransform);
			sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(iconPath);
			this.childImage.sprite = sprite;
			this.childImage.rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);
			
			if (this.isMinimap)
			{
				this.childImage.rectTransform.localScale = Vector3.one;
			}
		}

		public override void Update(IMapInterface map)
		{
			base.Update(map);
			var position = GameController.instance.playerEntity.transform.position;

			this.attachedImage.rectTransform.anchoredPosition = map.WorldToMapWithoutRotation(position.x, position.z);
			// The yaw is negated because UI z rotation turns counterclockwise while Unity's yaw
			// turns clockwise seen from above, so the background turns on screen the same way the
			// player turns in the world.
			float angle = -GameController.instance.playerEntity.transform.rotation.eulerAngles.y;
			this.attachedImage.rectTransform.localScale = Vector3.one * (this.isMinimap ? 0.5f : 1f) / map.GetScale();
			this.attachedImage.rectTransform.localRotation = Quaternion.Euler(0,0,angle);
			
			this.childImage.rectTransform.rotation = Quaternion.identity;
		}

		public override void Serialize(Hashtable hashtable)
		{
			base.Serialize(hashtable);
			hashtable["type"] = "SydaVio.UI.UISystem.HeroWindow.Contents.UIMapContentPlayerIcon";
		}

		public static UIMapContentPlayerIcon Deserialize(Hashtable data)
		{
			var content = new UIMapContentPlayerIcon();

			return content;
		}

		public override UIMapContent Clone()
		{
			var content = new UIMapContentPlayerIcon();
			content.SetId(this.id);
			content.SetLayer(this.layer);

			return content;
		}
	}
}
