/*
 * Base for items drawn on a map or minimap. Setup creates one Image object under the given parent,
 * and Destroy removes that object. Update receives the map so subclasses can reposition their
 * image. Subclasses override these steps along with Serialize, Deserialize and Clone, and each
 * writes a "type" string so a saved Hashtable can be matched back to its class. Setup must run
 * before Update or Destroy, because both use the image that Setup creates.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace SydaVio.UI.UISystem.HeroWindow.Contents
{
	public class UIMapContent
	{
		protected String id;
		protected Image attachedImage;
		protected Int32 layer;
		protected Boolean isStick = false;
		protected Boolean isMinimap = false;

		public virtual void Setup(RectTransform parent, IMapInterface map)
		{
			// Minimap detection happens here, so subclasses must read isMinimap only after calling
			// base.Setup.
			if (map is UI.UISystem.MiniMap.UIMinimap)
			{
				this.isMinimap = true;
			}
			var obj = new GameObject("icon", typeof(RectTransform), typeof(Image));
			obj.layer = LayerMask.NameToLayer("UI");
            this.attachedImage = obj.GetComponent<Image>();
            this.attachedImage.rectTransform.SetParent(parent);
		}

		public virtual Boolean IsNeedToSave()
		{
			return true;
		}

		public virtual void Update(IMapInterface map)
		{
		    
		}

		public virtual void Serialize(Hashtable hashtable)
		{
			// Hashtable.Add throws on an existing key, so subclasses replace "type" through the
			// indexer instead of adding it again.
			hashtable.Add("type", "SydaVio.UI.UISystem.HeroWindow.Contents.UIMapContent");

            hashtable.Add("layer", this.layer);
            hashtable.Add("id", this.id);

			hashtable.Add("stick", this.isStick);
		}

		public static UIMapContent Deserialize(Hashtable hashtable)
		{
			var content = new UIMapContent();

			content.SetStick((Boolean)hashtable["stick"]);
			
			return content;
		}

		public virtual void SetStick(bool flag)
		{
			this.isStick = flag;
		}

		public virtual UIMapContent Clone()
		{
			var content = new UIMapContent();
			
			content.SetId(this.id);
			content.SetLayer(this.layer);
			content.SetStick(this.isStick);

			return content;
		}

		public void SetLayer(Int32 layer)
		{
			this.layer = layer;
		}

		public int GetLayer(int layer)
		{
			return this.layer;
		}

        public void SetId(String id)
	    {
	        this.id = id;
	    }

	    public String GetId()
	    {
	        return this.id;
	    }

		public virtual void Destroy()
		{
			UnityEngine.Object.Destroy(this.attachedImage.gameObject);
		}
	}
}
