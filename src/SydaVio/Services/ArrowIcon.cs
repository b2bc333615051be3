/*
 * Holds the display settings of one icon tied to a streamed object's GUID and resolves its world
 * position. GetPosition returns zero for an unknown GUID, the loaded object's position raised by
 * its entity height when it is streamed in, and otherwise the position kept in the object's
 * storage record.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;

namespace SydaVio.Services
{
	public class ArrowIcon
	{
		private float radius;
		private float maxRadius;
		private Sprite sprite;
		private string GUID;
		private bool rotate;

		public string spritePath;

		public GameObject assignedGameObject;

		public Image assignedImage;

		public ArrowIcon(string GUID, float radius, Sprite sprite, bool rotate, string spritePath, float maxRadius)
		{
			this.GUID = GUID;
			this.radius = radius;
			this.sprite = sprite;
			this.rotate = rotate;
			this.spritePath = spritePath;
			this.maxRadius = maxRadius;
		}

		public bool GetRotate()
		{
			return rotate;
		}

		public Vector3 GetPosition()
		{
			if (!GameController.instance.streamController.IsGuidExists(GUID))
			{
				return Vector3.zero;
			}
			if (GameController.instance.streamController.IsGuidLoaded(GUID))
			{
				var obj = GameController.instance.streamController.GetObjectByGUID(GUID);
				return obj.transform.position + obj.GetGameEntity().height * Vector3.up;
			}

			return GameController.instance.streamController.GetStorageByGUID(GUID).GetPosition();
		}

		public Sprite GetSprite()
		{
			return sprite;
		}

		public float GetRadius()
		{
			return radius;
		}

		public float GetMaxRadius()
		{
			return maxRadius;
		}
	}
}
