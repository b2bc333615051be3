/*
 * Map icon that follows an object looked up by guid through the stream controller. Setup loads the
 * icon sprite at its native size, and each Update places the icon at the object's world x and z.
 * On the minimap a sticky icon also gets an edge marker, which Setup creates and Update points
 * toward the object while it is more than 40 units from the player. Setup, Update and Destroy all
 * check isStick, so SetStick must be called before Setup, as Deserialize and Clone do.
 */
using SydaVio.Core;
using System;
using System.Collections;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace SydaVio.UI.UISystem.HeroWindow.Contents
{
	public class UIMapContentObjectIcon : UIMapContent
	{
		protected String guid;
		protected String icon;

		protected Image stickImage;

		public UIMapContentObjectIcon(String guid, String icon)
		{
			this.guid = guid;
			this.icon = icon;
		}

		public override void Setup(RectTransform parent, IMapInterface map)
		{
			base.Setup(parent, map);

			var sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(this.icon);
            this.attachedImage.sprite = sprite;
            // The rect takes the native pixel size of the sprite's texture; on the minimap it is
            // then scaled to 0.8.
            this.attachedImage.rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);

			if (this.isMinimap)
			{
				this.attachedImage.rectTransform.localScale = Vector3.one*0.8f;
				if (this.isStick)
				{
					CreateStickImage(parent, map as SydaVio.UI.UISystem.MiniMap.UIMinimap);
				}
			}
		}

		public override void Update(IMapInterface map)
		{
			base.Update(map);

			var position = GameController.instance.streamController.GetPositionByGUID(this.guid);

			this.attachedImage.rectTransform.anchoredPosition = map.WorldToMapWithoutRotation(position.x, position.z);
			// World rotation is reset every frame so the icon stays upright even if the map
			// beneath it rotates.
			this.attachedImage.rectTransform.rotation = Quaternion.identity;

			if (this.isStick && this.isMinimap)
			{
				this.UpdateStickImage(position);
			}
		}

		public override void Serialize(Hashtable hashtable)
		{
			base.Serialize(hashtable);
			hashtable["type"] = "SydaVio.UI.UISystem.HeroWindow.Contents.UIMapContentObjectIcon";
			hashtable.Add("icon", icon);
			hashtable.Add("guid", guid);
		}

		public static UIMapContentObjectIcon Deserialize(Hashtable data)
		{
			var content = new UIMapContentObjectIcon(data["guid"] as string, data["icon"] as string);
			content.SetStick((Boolean) data["stick"]);

			return content;
		}

		public override UIMapContent Clone()
		{
			var content = new UIMapContentObjectIcon(this.guid, this.icon);
			content.SetId(this.id);
			content.SetLayer(this.layer);
			content.SetStick(this.isStick);

			return content;
		}

		public override void Destroy()
		{
			base.Destroy();
			if (this.isMinimap && this.isStick)
			{
				DestroyStickImage();
			}
		}

		public void CreateStickImage(Transform parent, UI.UISystem.MiniMap.UIMinimap map)
		{
			// The marker is parented to a "round-overlay" child of the minimap's parent, not to
			// the given parent, so its local position is measured from that overlay.
			var roundOvelray = map.transform.parent.FindChild("round-overlay");

			var obj = new GameObject("stick-icon", typeof(RectTransform), typeof(Image));
			
			obj.layer = LayerMask.NameToLayer("UI");
			this.stickImage = obj.GetComponent<Image>();
			this.stickImage.rectTransform.SetParent(roundOvelray);
			var sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(this.GetStickIcon());
			this.stickImage.sprite = sprite;
			this.stickImage.rectTransform.sizeDelta = new Vector2(32, 32);
		}

		public string GetStickIcon()
		{
			// Replaces the last four characters with "_stick.png", so "icons/chest.png" becomes
			// "icons/chest_stick.png". The icon string must be at least four characters long, or
			// Substring throws.
			return this.icon.Substring(0,this.icon.Length-4)+"_stick.png";
		}

		public void UpdateStickImage(Vector3 position)
		{
			if (GameController.instance.playerEntity.GetSimpleDistanceToVec(position) > 40)
			{
				this.stickImage.enabled = true;

				var dir = new Vector2(position.x, position.z) - GameController.instance.playerEntity.GetPosition();
				dir.Normalize();

				// Takes the direction from the player to the object in degrees and subtracts the
				// camera angle, which is held in radians. For example, an object due +x with
				// camera angle 0 gives 0.
				float atan = Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg - CameraEntity.current.angle*Mathf.Rad2Deg;
				// The 92-unit offset along x is rotated by that angle and becomes the marker's
				// position within the overlay.
				Vector2 el = Vector2Extensions.RotateAroundY(new Vector2(92,0), atan*Mathf.Deg2Rad);
				this.stickImage.rectTransform.localPosition = el;

				this.stickImage.rectTransform.localRotation = Quaternion.identity;

			}
			else
			{
				this.stickImage.enabled = false;
			}
		}

		public void DestroyStickImage()
		{
			if (this.stickImage != null)
			{
				UnityEngine.Object.Destroy(this.stickImage);
				this.stickImage = null;
			}
		}
	}
}
