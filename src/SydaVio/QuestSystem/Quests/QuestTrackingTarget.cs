/*
 * Holds the data for one quest tracking marker. It can be written to and read from a Hashtable
 * with fixed keys, or built from an XML node with default values.
 */
using System.Collections;
using UnityEngine;
using SydaVio.Extensions;

namespace SydaVio.QuestSystem.Quests
{
	public class QuestTrackingTarget
	{
		public string worldId, objectId;

		public bool isTag;

		public bool showZone = false;
		public float radius = 10.0f;

		/// <summary>
		/// The same arrow path is the default in QuestTracking.AddGuid.
		/// </summary>
		public string icon = "data/textures/icons/poi/arrow.png";
		public bool rotate = true;
		public bool showIconNear = true;

		/// <summary>
		/// The default is 1000 here, but DeserializeXML defaults to 10000.
		/// </summary>
		public float maxRadius = 1000f;

		public QuestTrackingTarget()
		{

		}

		public QuestTrackingTarget (string worldId)
		{
			this.worldId = worldId;
		}

		public QuestTrackingTarget (string worldId, string objectId)
		{
			this.worldId = worldId;
			this.objectId = objectId;
		}

		public Hashtable Serialize()
		{
			Hashtable data = new Hashtable ();

			data.Add ("worldId", worldId);
			data.Add ("objectId", objectId);
			data.Add ("radius", radius);
			data.Add ("icon", icon);
			data.Add ("rotate", rotate);
			data.Add ("maxradius", maxRadius);
			data.Add("showZone", showZone);
			data.Add("showIconNear", showIconNear);
			data.Add("isTag", isTag);

			return data;
		}

		/// <summary>
		/// Keys must match Serialize, including the lowercase "maxradius". The unboxing casts throw
		/// if a key is missing or holds another type, while worldId and objectId become null
		/// instead.
		/// </summary>
		public void Deserialize(Hashtable data)
		{
			worldId = data [ "worldId" ] as string;
			objectId = data [ "objectId" ] as string;
			radius = (float)data ["radius"];
			icon = (string)data ["icon"];
			rotate = (bool)data ["rotate"];
			maxRadius = (float)data ["maxradius"];
			showZone = (bool)data ["showZone"];
			showIconNear = (bool)data ["showIconNear"];
			isTag = (bool)data ["isTag"];
		}

		public string GetWorldId ()
		{
			return this.worldId;
		}

		public string GetObjectId ()
		{
			return this.objectId;
		}

		public float GetRadius ()
		{
			return radius;
		}

		public string GetIcon ()
		{
			return this.icon;
		}

		public bool GetRotate ()
		{
			return this.rotate;
		}

		public float GetMaxRadius()
		{
			return this.maxRadius;
		}

		/// <summary>
		/// worldId comes from the currently loaded world's uuid, not from the node. icon and rotate
		/// are not read and keep their field defaults.
		/// </summary>
		public static QuestTrackingTarget DeserializeXML(System.Xml.XmlNode node)
		{
			QuestTrackingTarget target = new QuestTrackingTarget (Core.GameController.instance.worldLoadInfo.uuid);

			target.objectId = node.GetStringAttribute ("objectId", "");
			target.radius = node.GetFloatAttribute( "radius", 10f);
			target.maxRadius = node.GetFloatAttribute ("maxRadius", 10000);
			target.showZone = node.GetBoolAttribute ("showZone", false);
			target.showIconNear = node.GetBoolAttribute ("showIconNear", true);
			target.isTag = node.GetBoolAttribute ("isTag", false);

			return target;
		}
	}
}
