/*
 * Shows pointer icons and map zones for the quest being tracked. Each icon is kept in mIcons under
 * its target id and owns a GameObject taken from a pool. LateUpdate places every icon each frame:
 * over its world point when it is on screen, otherwise on a ring around the screen centre, turned
 * toward the target. Track and UpdateTracking first clear all arrows and zones, then rebuild them
 * from the quest's tracking targets. Zones drawn on the hero map get fresh GUIDs, which are stored
 * in zoneIds so that ClearZones can remove exactly those zones.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Main;
using SydaVio.Core;
using SydaVio.Extensions;

namespace SydaVio.QuestSystem
{
	public class QuestTracking : Services.BaseService
	{
		/// <summary>
		/// Each id maps to a list, but AddTarget and AddGuid keep at most one icon per sprite path
		/// for an id. AlignIcon uses an icon's index in its list to stack icons that share an id.
		/// </summary>
		Dictionary<string, List<TrackingIcon>> mIcons;

		ObjectPool mObjectPool;

		/// <summary>
		/// Pixel step per list index for the ring radius of off-screen icons, so an icon at index 1
		/// sits 50 px closer to the centre than one at index 0.
		/// </summary>
		const float offset = -50f; 

		/// <summary>
		/// Map-content GUIDs added by DrawZones. ClearZones removes them from the map and then
		/// empties this list.
		/// </summary>
		List<string> zoneIds = new List<string> ();

		/// <summary>
		/// Set by Track and OnServiceStart and cleared by Untrack. The event handlers compare
		/// against it.
		/// </summary>
		Quests.IQuestInterface trackingQuest;

		bool isVisible = true;

		public QuestTracking()
		{
			mIcons = new Dictionary<string, List<TrackingIcon>>();

			// GameObject.Find returns null when the scene has no such object. The container's
			// first child is the template passed to the pool.
			GameObject pool = GameObject.Find ("UITrackQuestContainer");

			mObjectPool = pool.AddComponent<ObjectPool> ();
			mObjectPool.Setup (pool.transform.GetChild(0).gameObject, 10);
		}

		public void ResetCache()
		{

			// Null icon entries are skipped, and an empty dictionary does nothing.
			if (mIcons != null) {
				foreach (KeyValuePair<string, List<TrackingIcon>> items in mIcons) {

					foreach (TrackingIcon ithem in items.Value) {
						if (ithem != null) {
							ithem.ResetCache ();
						}

					}
				}
			}
		}

		public override void OnServiceStart ()
		{
			base.OnServiceStart ();

			// Both handlers act only when the changed quest is one that the tracked quest
			// contains, so changes to unrelated quests are ignored.
			GameController.Service<QuestSystem> ().OnQuestStatusChanged += delegate(Quests.IQuestInterface x) {
				if (x != null && trackingQuest != null && trackingQuest.Contain(x.GetId())) {
					UpdateTracking (trackingQuest);
				}
			};

			GameController.Service<QuestSystem> ().OnQuestInfoChanged += delegate(Quests.IQuestInterface x) {
				if (x != null && trackingQuest != null && trackingQuest.Contain(x.GetId())) {
					GameController.Service<UI.Narrative.UIQuestsWindow> ().OnInfoChanged (trackingQuest);
				}
			};

			// Restores the markers for a quest that QuestSystem already reports as tracked when
			// the service starts.
			var currentQuest = GameController.Service<QuestSystem> ().GetTrackingQuest ();

			if (currentQuest != null) {
				trackingQuest = currentQuest;
				UpdateTracking (currentQuest);
			}

			Main.Helpers.MegaConsole.AddFunc("Debug Quest Tracking", MegaConsoleGui, null);
		}

		/// <summary>
		/// Debug panel that lists every icon's GUID and position. The return value is always 0.
		/// </summary>
		int MegaConsoleGui()
		{
			GUILayout.BeginVertical (GUILayout.Width (150));

			foreach (var item in mIcons) {
				for (var i = 0; i < item.Value.Count; i++) {
					GUILayout.Label (item.Value[i].GetGUID () + "-" + item.Value [i].GetPosition (), new GUILayoutOption[]{ });
				}
			}

			GUILayout.EndVertical ();
			return 0;
		}

		/// <summary>
		/// Only stores the flag. On the next LateUpdate, AlignIcon sets each icon's alpha to 0
		/// while the flag is false, and all icons stay in mIcons and keep their pooled objects.
		/// </summary>
		public void SetVisible(bool flag)
		{
			this.isVisible = flag;
		}


		/// <summary>
		/// Reads the tracked quest from QuestSystem, not from the field, and does nothing when
		/// there is none. The local variable hides the field, so the field is not changed.
		/// </summary>
		public void UpdateTracking()
		{
			var trackingQuest = GameController.Service<QuestSystem> ().GetTrackingQuest ();

			if (trackingQuest != null) {
				UpdateTracking (trackingQuest);
			}

		}


		public void ClearZones()
		{
			foreach (var item in zoneIds) {
				GameController.Service<Services.UIWindowServices> ().GetWindow<UI.UISystem.HeroWindow.UIHeroWindow> ().GetControl<UI.UISystem.HeroWindow.UIMap> ().Remove (item, true);
			}

			zoneIds.Clear ();
		}

		/// <summary>
		/// Clears every arrow and zone before the rebuild, so icons of earlier targets never
		/// remain. If tracking is disabled, the call only clears. A null target falls back to the
		/// first storage tagged "MainBuildingEntity", using the same defaults as AddGuid.
		/// </summary>
		public void UpdateTracking(Quests.IQuestInterface quest)
		{
			GameController.Service<UI.Narrative.UIQuestsWindow> ().OnInfoChanged (quest);

			ClearArrows ();
			ClearZones ();

			var targets = quest.GetTrackingTarget ();

			if (quest.IsTrackingEnabled ()) {
				for (int i = 0; i < targets.Length; i++) {
					if (targets [i] != null ) {
						AddTarget (targets [i]);
					}else{
						var list = GameController.instance.streamController.tagDatabase.GetStoragesByTag ("MainBuildingEntity");

						if (list.Count > 0) {
							AddGuid (list[0].GetGUID (), 10.0f,"data/textures/icons/poi/arrow.png", true, 10000f);
						}
					}
				}
			}
				
				
		}

		/// <summary>
		/// For each tag it tries three sources in order and uses the first match: storages in the
		/// tag database, then a stream GUID, then a named world place. Every spot gets a radius of
		/// at least 30, so a radius of 10 becomes 30.
		/// </summary>
		public void DrawZones(string[] tags, float[] radiuses)
		{
			if (tags == null || GameController.instance == null || GameController.instance.streamController == null || GameController.instance.streamController.tagDatabase == null) {

				return;
			}

			for (int t = 0; t < tags.Length; t++) {
				string tag = tags [t];

				var objects = GameController.instance.streamController.tagDatabase.GetStoragesByTag (tag);

				if (objects.Count > 0) {

					List<Vector2> pos = new List<Vector2> ();

					for (var i = 0; i < objects.Count; i++) {

						Vector3 temp2 = objects [i].GetPosition ();

						var p2 = new Vector2 (temp2.x, temp2.z);
						bool flag = true;

						// Skips a storage that lies within 70 units of a spot already added for
						// this tag. Example: storages at (0,0), (50,0) and (100,0) give spots at
						// (0,0) and (100,0).
						for (int j = 0; j < pos.Count; j++) {
							if (Vector2.Distance (pos [j], p2) < 70f) {
								flag = false;
								break;
							}
						}

						if (flag) {
							var guid = System.Guid.NewGuid ().ToString ();

							pos.Add (p2);
							zoneIds.Add (guid);
							UI.UISystem.HeroWindow.Contents.UIMapContent spot = new UI.UISystem.HeroWindow.Contents.UIMapContentSpot (p2, Mathf.Max(30f, radiuses[t]));
							GameController.Service<Services.UIWindowServices> ().GetWindow<UI.UISystem.HeroWindow.UIHeroWindow> ().GetControl<UI.UISystem.HeroWindow.UIMap> ().AddContent (guid, spot, 1, true);
						}
					}
				} else if (GameController.instance.streamController.IsGuidExists (tag)) {
					
					Vector3 temp2 = GameController.instance.streamController.GetPositionByGUID (tag);

					var guid = System.Guid.NewGuid ().ToString ();

					zoneIds.Add (guid);
					UI.UISystem.HeroWindow.Contents.UIMapContent spot = new UI.UISystem.HeroWindow.Contents.UIMapContentSpot (new Vector2(temp2.x, temp2.z), Mathf.Max(30f, radiuses[t]));
					GameController.Service<Services.UIWindowServices> ().GetWindow<UI.UISystem.HeroWindow.UIHeroWindow> ().GetControl<UI.UISystem.HeroWindow.UIMap> ().AddContent (guid, spot, 1, true);

				} else if (GameController.Service<Services.WorldPlaceManager> ().isPlaceExists (tag)) {

					// World places are 2D. The x and y of the place become world x and z, with y
					// set to 0.
					Vector2 poss = GameController.Service<Services.WorldPlaceManager> ().GetWorldPlace (tag);
					Vector3 temp2 = new Vector3 (poss.x, 0, poss.y);

					var guid = System.Guid.NewGuid ().ToString ();

					zoneIds.Add (guid);
					UI.UISystem.HeroWindow.Contents.UIMapContent spot = new UI.UISystem.HeroWindow.Contents.UIMapContentSpot (new Vector2(temp2.x, temp2.z), Mathf.Max(30f, radiuses[t]));
					GameController.Service<Services.UIWindowServices> ().GetWindow<UI.UISystem.HeroWindow.UIHeroWindow> ().GetControl<UI.UISystem.HeroWindow.UIMap> ().AddContent (guid, spot, 1, true);

				}
			}
		}

		/// <summary>
		/// Starts the window's Show coroutine and rebuilds the markers at once, without waiting for
		/// the coroutine.
		/// </summary>
		public void Track(Quests.IQuestInterface quest)
		{
			GameController.instance.StartCoroutine (GameController.Service<UI.Narrative.UIQuestsWindow> ().Show(quest));
			trackingQuest = quest;
			UpdateTracking (trackingQuest);
		}

		/// <summary>
		/// Ignores its argument and clears whatever quest is being tracked.
		/// </summary>
		public void Untrack(Quests.IQuestInterface quest)
		{
			GameController.instance.StartCoroutine (GameController.Service<UI.Narrative.UIQuestsWindow> ().Hide());
			ClearArrows ();
			ClearZones ();

			trackingQuest = null;
		}

		public void ClearArrows()
		{
			// Keys are copied first because Remove deletes dictionary entries, and doing that
			// while enumerating the dictionary would throw.
			List<string> keys = new List<string> ();

			foreach (KeyValuePair<string, List<TrackingIcon>> items in mIcons) {
				keys.Add (items.Key);
			}

			for (int i = 0; i < keys.Count; i++) {
				Remove (keys [i]);
			}
		}

		public bool IsTrackPosition(Vector3 pos)
		{
			foreach (KeyValuePair<string, List<TrackingIcon>> items in mIcons) {
				for (int i = 0; i < items.Value.Count; i++) {
					// Uses Unity's Vector3 ==, which treats very close positions as equal.
					if (items.Value [i].GetPosition () == pos) {
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// The pooled object is fetched before the duplicate check. When the id already has an icon
		/// with the same sprite path, that object is deactivated and released, and no zone is
		/// drawn. Only a newly added icon whose target has showZone set draws a zone, using the
		/// object id as the tag.
		/// </summary>
		public void AddTarget(Quests.QuestTrackingTarget target)
		{
			TrackingIcon icon = new TrackingIcon (target.GetObjectId (), target.GetRadius (), GameController.instance.gameFacadeInstance.textureDatabase.GetSprite (target.GetIcon ()),target.GetRotate(), target.GetIcon (), target.isTag);
			icon.assignedGameObject = mObjectPool.Fetch (true);

			icon.assignedGameObject.SetActive (true);
			icon.assignedGameObject.GetComponent<UnityEngine.UI.Image> ().sprite = icon.GetSprite ();
			icon.assignedImage = icon.assignedGameObject.GetComponent<UnityEngine.UI.Image> ();
			icon.maxRadius = target.GetMaxRadius ();
			icon.showNearIcon = target.showIconNear;

			if (mIcons.ContainsKey (target.GetObjectId ())) {
				for (var i = 0; i < mIcons [target.GetObjectId ()].Count; i++) {
					if (mIcons [target.GetObjectId ()] [i].spritePath == icon.spritePath) {
						icon.assignedGameObject.SetActive (false);
						mObjectPool.Release (icon.assignedGameObject);
						return;
					}
				}
				mIcons [target.GetObjectId ()].Add (icon);
			} else {
				mIcons.Add (target.GetObjectId (), new List<TrackingIcon> () { icon });
			}

			if (target.showZone) {

				DrawZones (new string[]{ target.GetObjectId () }, new float[]{ target.GetRadius () });
			}
		}

		/// <summary>
		/// Works like AddTarget but from explicit arguments. isTag is false, showNearIcon keeps the
		/// TrackingIcon default, and no zone is drawn.
		/// </summary>
		public void AddGuid(string guid, float radius = 10.0f, string image = "data/textures/icons/poi/arrow.png", bool rotate = true, float maxRadius = 10000f)
		{
			TrackingIcon icon = new TrackingIcon (guid, radius, GameController.instance.gameFacadeInstance.textureDatabase.GetSprite (image), rotate, image, false);
			icon.assignedGameObject = mObjectPool.Fetch (true);

			icon.assignedGameObject.SetActive (true);
			icon.assignedGameObject.GetComponent<UnityEngine.UI.Image> ().sprite = icon.GetSprite ();
			icon.assignedImage = icon.assignedGameObject.GetComponent<UnityEngine.UI.Image> ();
			icon.maxRadius = maxRadius;

			if (mIcons.ContainsKey (guid)) {
				for (var i = 0; i < mIcons [guid].Count; i ++) {
					if (mIcons [guid] [i].spritePath == icon.spritePath) {
						icon.assignedGameObject.SetActive (false);
						mObjectPool.Release (icon.assignedGameObject);
						return;
					}
				}
				mIcons [guid].Add (icon);
			} else {
				mIcons.Add (guid, new List<TrackingIcon> () { icon });
			}
		}

		/// <summary>
		/// With no sprite, every icon under the id is released and the key is dropped. With a
		/// sprite, only the first icon with that path is released, and the key is dropped once its
		/// list is empty. An unknown id is ignored.
		/// </summary>
		public void Remove(string guid, string sprite = null)
		{
			if (mIcons.ContainsKey (guid)) {

				if (string.IsNullOrEmpty (sprite)) {
					for (var i = 0; i < mIcons [guid].Count; i++) {
						var icon = mIcons [guid] [i];
						icon.assignedGameObject.SetActive (false);
						mObjectPool.Release (icon.assignedGameObject);
					}
					mIcons.Remove (guid);
				} else {
					for (var i = 0; i < mIcons[guid].Count; i++) {
						if (mIcons [guid] [i].spritePath == sprite) {
							var icon = mIcons [guid] [i];
							icon.assignedGameObject.SetActive (false);
							mObjectPool.Release (icon.assignedGameObject);
							mIcons [guid].RemoveAt (i);
							break;
						}
					}

					if (mIcons [guid].Count == 0) {
						mIcons.Remove (guid);
					}
				}
			}
		}

		public override bool NeedLateUpdate ()
		{
			// Returning true makes the service receive LateUpdate calls.
			return true;
		}

		public override void LateUpdate ()
		{
			base.LateUpdate ();

			foreach (KeyValuePair<string, List<TrackingIcon>> items in mIcons) {
				for (int i = 0 ; i < items.Value.Count; i ++) {
					AlignIcon (items.Value [i], i);
				}
			}
		}

		/// <summary>
		/// Icon positions are set after the player and camera have moved in this frame, and i is
		/// the icon's index within its id.
		/// </summary>
		public void AlignIcon(TrackingIcon icon, int i)
		{
			if (!isVisible) {
				icon.assignedImage.canvasRenderer.SetAlpha (0);
				return;
			}



			// Puts the target at the player's height, so the direction and the distances below are
			// horizontal only.
			Vector3 p1 = new Vector3(icon.GetPosition().x, GameController.instance.playerEntity.transform.position.y, icon.GetPosition().z);

			Vector3 direction = (p1 - GameController.instance.playerEntity.transform.position).normalized;
			// Rotating by the negative camera angle makes the direction relative to the camera's
			// view. World x and z then map to screen x and y.
			direction = direction.RotateAroundY(-Entities.Camera.CameraEntity.current.angle);
			Vector3 finalAt = new Vector3 (direction.x, direction.z, 0);
			Vector3 center = new Vector3 (Screen.width / 2f, Screen.height / 2f, 0);
			bool isOffscreen = AlignRectTransformToScreen (icon.assignedImage.rectTransform);

			Vector3 p = Camera.main.WorldToScreenPoint (icon.GetPosition ());

			// The icon counts as on screen only if it is not a place, lies in front of the camera
			// (z > 0) and falls strictly inside the screen.
			if (!icon.IsPlace () && p.z > 0 && p.x > 0 && p.x < Screen.width && p.y > 0 && p.y < Screen.height) {
				isOffscreen = false;
			} else {
				isOffscreen = true;
			}


			if (isOffscreen) {

				// Off screen, the icon shows only inside its max radius. The ring radius is
				// Screen.height/2 - 20 + offset*i, so at a height of 1080 it is 520 px for i = 0
				// and 470 px for i = 1.
				bool flag = Vector3.Distance (p1, GameController.instance.playerEntity.transform.position) < icon.GetMaxRadius();

				icon.assignedImage.canvasRenderer.SetAlpha (flag ? 1 : 0);
				icon.assignedImage.rectTransform.position = (finalAt * (Screen.height / 2 - 20 + offset * i)) + center;

				if (icon.GetRotate ()) {
					// The angle of finalAt minus 90 degrees turns the sprite's up axis toward the
					// target.
					icon.assignedImage.transform.rotation = Quaternion.Euler (0f, 0f, Mathf.Atan2 (finalAt.y, finalAt.x) * Mathf.Rad2Deg - 90);
				}

			} else {

				// On screen, the icon is drawn 1 + i/2 world units above the target (2 units for i
				// = 2). Its visibility depends only on showNearIcon.
				icon.assignedImage.rectTransform.position = Camera.main.WorldToScreenPoint(icon.GetPosition() + (Vector3.up * (1f + i/2f)));
				if (icon.GetRotate ()) {
					icon.assignedImage.transform.rotation = Quaternion.Euler (0f, 0f, 180);
				}
				icon.assignedImage.canvasRenderer.SetAlpha (icon.showNearIcon ? 1 : 0);
			}

			// These checks run last and override the alpha set above: the icon is hidden inside
			// its radius when showNearIcon is false, and whenever its world x is within 2 of zero.
			if (!icon.showNearIcon && Vector3.Distance (p1, GameController.instance.playerEntity.cachedTransform.position) < icon.GetRadius()) {
				icon.assignedImage.canvasRenderer.SetAlpha (0);
			}
			if (Mathf.Abs (icon.GetPosition ().x) < 2) {
				icon.assignedImage.canvasRenderer.SetAlpha (0);
			}

		}

		/// <summary>
		/// Clamps the rect into a screen-sized area centred on the origin of anchored space,
		/// shifting it by its overflow on each side. Example: width 1920 and rect xMin -1000 give a
		/// shift of 40 px to the right. It returns whether any shift was needed.
		/// </summary>
		private bool AlignRectTransformToScreen(RectTransform rectTransform) 
		{
			bool isOffScreen = false;
			Rect rect = rectTransform.rect;
			rect.x += rectTransform.anchoredPosition.x;
			rect.y += rectTransform.anchoredPosition.y;

			Rect screen = new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
			Vector3 validPosition = rectTransform.anchoredPosition;

			if (rect.xMin < screen.xMin) {
				isOffScreen = true;
				validPosition += Vector3.right * (screen.xMin - rect.xMin);
			}
			if (rect.xMax > screen.xMax) {
				isOffScreen = true;
				validPosition += Vector3.left * (rect.xMax - screen.xMax);
			}
			if (rect.yMin < screen.yMin) {
				isOffScreen = true;
				validPosition += Vector3.up * (screen.yMin - rect.yMin);
			}
			if (rect.yMax > screen.yMax) {
				isOffScreen = true;
				validPosition += Vector3.down * (rect.yMax - screen.yMax);
			}

			rectTransform.anchoredPosition = validPosition;
			return isOffScreen;
		}

		/// <summary>
		/// Gets the position of current tracking quest.
		/// </summary>
		/// <returns>The tracking position.</returns>
		internal Vector3 GetCurrentTrackingPosition (bool checkPlayerDistance = false)
		{
			// The first pass only looks at icons in the current world, and the second accepts any
			// icon. Both skip zero positions and, with checkPlayerDistance, icons within 3
			// horizontal units of the player. Dictionary order decides which icon wins, and the
			// player's position is returned when nothing qualifies.
			if (mIcons.Count > 0) {

				foreach (KeyValuePair<string, List<TrackingIcon>> item in mIcons) {

					List<TrackingIcon> icons = item.Value;
					if (icons != null && icons.Count > 0) {

						for (var i = 0; i < icons.Count; i++) {

							if (!icons [i].InThisWorld ()) {
								continue;
							}

							Vector3 iconPos = icons [i].GetPosition ();
							Vector3 pos = GameController.instance.playerEntity.cachedTransform.position;

							float distanceBetweenPlayer = Vector2.Distance (new Vector2 (iconPos.x, iconPos.z), new Vector2 (pos.x, pos.z));

							if (icons [i].GetPosition () != Vector3.zero && (!checkPlayerDistance || distanceBetweenPlayer > 3f)) {

								return icons [i].GetPosition ();
							}

						}
					}
				}


				foreach (KeyValuePair<string, List<TrackingIcon>> item in mIcons) {

					List<TrackingIcon> icons = item.Value;
					if (icons != null && icons.Count > 0) {

						for (var i = 0; i < icons.Count; i++) {

							Vector3 iconPos = icons [i].GetPosition ();
							Vector3 pos = GameController.instance.playerEntity.cachedTransform.position;

							float distanceBetweenPlayer = Vector2.Distance (new Vector2 (iconPos.x, iconPos.z), new Vector2 (pos.x, pos.z));

							if (icons [i].GetPosition () != Vector3.zero && (!checkPlayerDistance || distanceBetweenPlayer > 3f)) {

								return icons [i].GetPosition ();
							}
						}
					}
				}
			}

			return GameController.instance.playerEntity.cachedTransform.position;
		}


	}
}
