/*
 * Object icon whose scale is recomputed every frame against the map's zoom. Base placement runs
 * first, then the local scale becomes 0.8 on the minimap or 1 elsewhere, divided by
 * map.GetScale().
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow.Contents
{
	public class UIMapContentObjectScaledIcon : UIMapContentObjectIcon
	{
		public UIMapContentObjectScaledIcon(String guid, String icon) : base(guid, icon)
		{
		}

		public override void Update(IMapInterface map)
		{
			base.Update(map);
            // On the minimap at scale 2, for example, the icon's local scale is 0.4; this replaces
            // the 0.8 set in Setup.
            this.attachedImage.rectTransform.localScale = Vector3.one * (this.isMinimap ? 0.8f : 1f) / map.GetScale();
		}

		public override void Serialize(Hashtable hashtable)
		{
			base.Serialize(hashtable);
			hashtable["type"] = "SydaVio.UI.UISystem.HeroWindow.Contents.UIMapContentObjectScaledIcon";
		}

		public static UIMapContentObjectScaledIcon Deserialize(Hashtable data)
		{
			var content = new UIMapContentObjectScaledIcon(data["guid"] as string, data["icon"] as string);
			content.SetStick((Boolean) data["stick"]);

			return content;
		}

		public override UIMapContent Clone()
		{
			var content = new UIMapContentObjectScaledIcon(this.guid, this.icon);
			content.SetId(this.id);
			content.SetLayer(this.layer);
			content.SetStick(this.isStick);

			return content;
		}
	}
}
