/*
 * Draws a navigation line on the map from the player to the quest tracking position. Setup hides
 * the base image and keeps it as a zero-size, unscaled anchor for a child UILineRenderer. Each
 * Update asks the nav service for a path, converts the path to map coordinates and hands the
 * points to the renderer. Within 10 horizontal units of the target the line is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Main.Services.NavService;
using SydaVio.QuestSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace SydaVio.UI.UISystem.HeroWindow.Contents
{
	public class UIMapPathIcon : UIMapContent
	{
		private UILineRenderer lineRenderer;

		public override void Setup(RectTransform parent, IMapInterface map)
		{
			base.Setup(parent, map);

			var obj = new GameObject("lr", typeof(RectTransform), typeof(UILineRenderer));
			obj.layer = LayerMask.NameToLayer("UI");

			this.lineRenderer = obj.GetComponent<UILineRenderer>();
			this.lineRenderer.rectTransform.SetParent(this.attachedImage.rectTransform);
			this.lineRenderer.LineThickness = 5;
			this.lineRenderer.color = Color.blue;

			this.attachedImage.enabled = false;
			this.attachedImage.rectTransform.localScale = Vector3.one;
			this.lineRenderer.rectTransform.localScale = Vector3.one;
			this.attachedImage.rectTransform.sizeDelta = Vector3.zero;
			this.lineRenderer.rectTransform.sizeDelta = Vector3.zero;
			this.attachedImage.rectTransform.localPosition = Vector3.zero;
			this.lineRenderer.rectTransform.localPosition = Vector3.zero;
        }

		public override void Update(IMapInterface map)
		{
			base.Update(map);
			
			// pos keeps world x and z for the path query; the 3D position's height is zeroed next
			// so the distance check is horizontal only.
			var position = GameController.instance.playerEntity.cachedTransform.position;
			Vector2 pos = new Vector2(position.x,position.z);

            position.y = 0;

		    var trackingPos = GameController.Service<QuestTracking>().GetCurrentTrackingPosition();
            trackingPos.y = 0;

            if (Vector3.Distance(position, trackingPos) > 10f)
            {
                this.lineRenderer.enabled = true;

                Vector3 place = GameController.Service<QuestTracking>().GetCurrentTrackingPosition();
                Vector2 placeVector2 = new Vector2(place.x, place.z);

                List<Vector2> navPath = GameController.Service<NavService>().GetOptimumWayFast(pos, placeVector2);
                var positions = new List<Vector2>();
                positions.Add(map.WorldToMapWithoutRotation(pos.x, pos.y));
                // The first path point is replaced by the player's closest point on the first
                // segment, so the line joins the path where the player stands rather than running
                // to the path's first node.
                if (navPath.Count > 1)
                {
                    Vector3 closestPoint = DistanceHelper.GetClosestPointOnLineSegment(navPath[0], navPath[1], pos);
                    navPath.RemoveAt(0);
                    navPath.Insert(0, closestPoint);
                }
                foreach (Vector2 pathPoint in navPath)
                {
                    positions.Add(map.WorldToMapWithoutRotation(pathPoint.x, pathPoint.y));
                }

                // Drops points within 20 map units of the start while more than two remain, so the
                // line keeps at least two points. For example, [start, a 15 away, b] becomes
                // [start, b].
                while (positions.Count > 2)
                {
                    if (Vector2.Distance(positions[0], positions[1]) < 20f)
                    {
                        positions.RemoveAt(1);
                    }
                    else
                    {
                        break;
                    }
                }


                lineRenderer.Points = positions.ToArray();
                // Marks the renderer dirty so it rebuilds with the new points.
                lineRenderer.SetAllDirty();
            }
            else
            {
                this.lineRenderer.enabled = false;
            }
		}

		public override void Serialize(Hashtable hashtable)
		{
			base.Serialize(hashtable);
			hashtable["type"] = "SydaVio.UI.UISystem.HeroWindow.Contents.UIMapPathIcon";
		}

		public static UIMapPathIcon Deserialize(Hashtable data)
		{
			var content = new UIMapPathIcon();

			return content;
		}

		public override UIMapContent Clone()
		{
			var content = new UIMapPathIcon();
			content.SetId(this.id);
			content.SetLayer(this.layer);
			
			return content;
		}
	}
}
