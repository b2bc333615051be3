/*
 * Runs the full map in the hero window. The map is a scrollable, zoomable content rect of
 * contentSize units with a background texture, a war-fog overlay, and four icon layers holding
 * UIMapContent items keyed by id. World x/z positions are normalized by worldFacade.worldSize and
 * scaled to map units. The content can turn with the camera and can keep the player centred.
 * Update handles gamepad or mouse input only while focused, but refreshes every content item every
 * 0.1 s in all cases. AddContent and Remove mirror items to the minimap by default. Serialize and
 * Deserialize store icons under "uimap" in the world hashtable, and fog is saved separately.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Extensions.Components;
using SydaVio.UI.UISystem.Base;
using SydaVio.Entities.Constructions;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Profile;
using SydaVio.UI.UISystem.MiniMap;
using SydaVio.UI.UISystem.HeroWindow.Contents;

namespace SydaVio.UI.UISystem.HeroWindow
{
	public class UIMap : UIControl, IMapInterface
	{
		/// <summary>
		/// Side length of the map content in map units. Normalized world positions from 0 to 1 are
		/// multiplied by it.
		/// </summary>
		public const int contentSize = 2000;

		/// <summary>
		/// Current zoom, kept within scaleMin..scaleMax. Awake's Zoom(0) applies this starting
		/// value to the content.
		/// </summary>
		private float scale = 0.5f;

		private ScrollRect scrollRect;

		private RawImage backgroundImage;
		private RectTransform content;

		/// <summary>
		/// Countdown to the next content refresh. It starts at 0, so the first Update already
		/// refreshes.
		/// </summary>
		private float updateTime = 0;
		private float updateEvery = 0.1f;

		private const float scaleMin = 0.2f;
		private const float scaleMax = 2.5f;
		private const float scaleSpeed = 0.05f;

		private UIWarFog warFog;

		/// <summary>
		/// Set when the map is shown or TrackHero runs. Cleared by stick panning or a left click
		/// inside the control.
		/// </summary>
		private bool trackPlayer = false;

		/// <summary>
		/// Content must contain children named layer_0 to layer_3.
		/// </summary>
		private const int layerCount = 4;
		private RectTransform[] layers = new RectTransform[layerCount];
		/// <summary>
		/// Ids are unique, and AddContent ignores a second item with an id already present.
		/// </summary>
		private Dictionary<string, UIMapContent> contentList;

		public override void Awake()
		{
			base.Awake();
			this.backgroundImage = base.transform.FindChild("content/background").GetComponent<UnityEngine.UI.RawImage>();
			this.content = base.transform.FindChild("content").GetComponent<RectTransform>();
			this.scrollRect = base.GetComponent<ScrollRect>();
			this.contentList = new Dictionary<string, UIMapContent>();
			this.warFog = base.transform.FindChild("content/fog").gameObject.AddComponent<UIWarFog>();
			string worldName = WorldDefinitionManager.GetWorldName(GameController.instance.worldLoadInfo.uuid);
			// The unknown-world marker becomes an empty string before translation.
			worldName = (worldName == "_WORLD_UNKNOWN") ? "" : worldName;
			base.transform.FindChild("worldname").GetComponent<Text>().text = T._(worldName);
			for (int i = 0; i < layerCount; i++)
			{
				this.layers[i] = this.content.FindChild("layer_" + i.ToString()).GetComponent<RectTransform>();
			}
			this.Zoom(0f);
		}

		public void SetBackgroundImage(UnityEngine.Texture rtTexture)
		{
			this.backgroundImage.texture = rtTexture;
		}

		/// <summary>
		/// Each unit of value changes scale by scaleSpeed. One wheel notch moves 0.5 to 0.55, and
		/// from 2.48 the result is clamped to 2.5.
		/// </summary>
		public void Zoom(float value)
		{
			this.scale += value * scaleSpeed;
			this.scale = Mathf.Clamp(this.scale, scaleMin, scaleMax);
			this.content.localScale = Vector3.one * this.scale;
		}

		public void ProcessCameraRotation()
		{
			if (CameraEntity.current != null)
			{
				// Turns the content by the negative camera angle, converted from radians to
				// degrees. Without a current camera nothing changes.
				this.content.localRotation = Quaternion.Euler(0, 0, -CameraEntity.current.angle * Mathf.Rad2Deg);
			}
		}

		/// <summary>
		/// Conver world coordinates to map coordinates
		/// </summary>
		/// <returns>result of converting</returns>
		/// <param name="x">world x.</param>
		/// <param name="z">world z.</param>
		public Vector2 WorldToMapWithoutRotation(float x, float z)
		{
			// Returns an offset from the map centre. With worldSize 1000, (750, 250) normalizes to
			// (0.75, 0.25), centres to (0.25, -0.25) and scales to (500, -500).
			Vector2 worldSize = new Vector2(GameController.instance.worldFacade.worldSize, GameController.instance.worldFacade.worldSize);
			Vector2 bufferVector = new Vector2(x / worldSize.x, z / worldSize.y);
			bufferVector -= Vector2.one * 0.5f;
			Vector2 result = bufferVector;
			result *= contentSize;

			return result;
		}

		/// <summary>
		/// Convert world coordinates to map coordinates
		/// </summary>
		/// <returns>result of converting</returns>
		/// <param name="x">world x.</param>
		/// <param name="z">world z.</param>
		public Vector2 WorldToMap(float x, float z)
		{
			// Unlike the method above, this follows the content's current rotation and returns a
			// corner-based position. The centred offset is rotated by the content's z angle and
			// shifted back by 0.5 before scaling. With no rotation, (750, 250) in a 1000-unit
			// world gives (1500, 500).
			Vector2 worldSize = new Vector2(GameController.instance.worldFacade.worldSize, GameController.instance.worldFacade.worldSize);
			Vector2 bufferVector = new Vector2(x / worldSize.x, z / worldSize.y);
			bufferVector -= Vector2.one * 0.5f;
			Vector2 result = bufferVector;
			//rotate
			result = result.RotateAroundY(content.localRotation.eulerAngles.z * Mathf.Deg2Rad);
			result = (result + Vector2.one * 0.5f) * contentSize;

			return result;
		}

		/// <summary>
		/// Undoes WorldToMap's corner shift, scales by the current zoom and moves the content by
		/// the negated offset. Then it clamps the scroll positions to 0..1 so the view stays inside
		/// the map. Example: worldSize 1000, point (750, 250), no rotation, scale 0.5 gives (1500,
		/// 500), then (0.25, -0.25), then (250, -250), so localPosition becomes (-250, 250).
		/// </summary>
		public void ShowPosition(float x, float z)
		{
			Vector2 mapPosition = WorldToMap(x, z);
			mapPosition /= contentSize;
			mapPosition -= Vector2.one * 0.5f;
			mapPosition *= contentSize * GetScale();

			content.localPosition = -mapPosition;
			if (scrollRect.horizontalNormalizedPosition < 0)
				scrollRect.horizontalNormalizedPosition = 0;
			if (scrollRect.horizontalNormalizedPosition > 1)
				scrollRect.horizontalNormalizedPosition = 1;
			if (scrollRect.verticalNormalizedPosition < 0)
				scrollRect.verticalNormalizedPosition = 0;
			if (scrollRect.verticalNormalizedPosition > 1)
				scrollRect.verticalNormalizedPosition = 1;
		}


		public void Update()
		{
			// Input is read only while the map has focus. The throttled refresh below runs whether
			// or not it does.
			if (isFocus)
			{
				if (GameController.instance.inputService.IsGamepad())
				{
					if (GameController.instance.inputService.TopButtonWasPressed("herowindow"))
					{
						AudioHelper.PostEvent("Play_MenuPressButton");
						this.TrackHero();
					}

					if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
					{
						AudioHelper.PostEvent("Play_CloseWindow");
						mainWindow.SetActive(false);
					}

					Vector3 look = GameController.instance.inputService.GetLookValue("herowindow");
					if (look.magnitude > 0)
					{
						// Full stick deflection pans a third of the scroll range per second.
						// Vertical panning uses the look vector's z value.
						this.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(this.scrollRect.horizontalNormalizedPosition + Time.deltaTime * (look.x / 3f));
						this.scrollRect.verticalNormalizedPosition = Mathf.Clamp01(this.scrollRect.verticalNormalizedPosition + Time.deltaTime * (look.z / 3f));
						trackPlayer = false;
					}

					if (GameController.instance.inputService.LeftBumperIsPressed("herowindow"))
					{
						// A held bumper feeds 10·deltaTime into Zoom, about 0.5 scale per second.
						this.Zoom(-10f * Time.deltaTime);
					}
					else if (GameController.instance.inputService.RightBumperIsPressed("herowindow"))
					{
						this.Zoom(10f * Time.deltaTime);
					}
				}
				else
				{
					if (Input.mouseScrollDelta.y != 0)
					{
						this.Zoom(Input.mouseScrollDelta.y);
					}
					// Clicks outside the control leave tracking on.
					if (Input.GetMouseButtonDown(0) && !this.IsCursorOutOfControl())
					{
						trackPlayer = false;
					}
				}

				if (trackPlayer)
				{
					// While tracking, the map is recentred on the player every focused frame,
					// which overrides any manual scroll.
					ShowPosition(GameController.instance.playerEntity.transform.position.x, GameController.instance.playerEntity.transform.position.z);
				}
			}

			updateTime -= Time.deltaTime;
			if (updateTime < 0f)
			{
				foreach (KeyValuePair<string, UIMapContent> item in this.contentList)
				{
					item.Value.Update(this);
				}
				updateTime = updateEvery;
			}
		}

		#region EventHandlers

		public void OnActivateTab()
		{
			this.mainWindow.SetFocus(this);
		}

		/// <summary>
		/// Showing the map always turns player tracking back on.
		/// </summary>
		public override void SetActive(bool flag)
		{
			base.SetActive(flag);
			if (flag)
			{
				trackPlayer = true;
			}
		}

		public override void SetFocus(bool flag)
		{
			// Context buttons depend on the input device, so they are rebuilt each time focus is
			// gained.
			base.SetFocus(flag);
			if (flag)
			{
				this.UpdateContextButtons();
			}
		}

		private void UpdateContextButtons()
		{
			if (GameController.instance.inputService.IsGamepad())
			{
				// The three arrays are parallel. Zoom and move entries have null callbacks and
				// only label the bumpers and stick, which Update handles itself.
				this.SetupContextButtons(new string[]{
					"lb",
					"rb",
					"rs",
					"1",
					"2"
				}, new string[]{
					"_MENU_ZOOM",
					"_MENU_ZOOM",
					"_MENU_MOVE",
					"_MENU_CENTER_HERO",
					"_MENU_CLOSE"
				}, new UIContextButtonPanel.ContextButtonDelegate[]{
					null,
					null,
					null,
					new UIContextButtonPanel.ContextButtonDelegate(TrackHero),
					new UIContextButtonPanel.ContextButtonDelegate(MenuClose)
				});
			}
			else
			{
				this.SetupContextButtons(new string[]{
					"1",
					"2"
				}, new string[]{
					"_MENU_CENTER_HERO",
					"_MENU_CLOSE"
				}, new UIContextButtonPanel.ContextButtonDelegate[]{
					new UIContextButtonPanel.ContextButtonDelegate(TrackHero),
					new UIContextButtonPanel.ContextButtonDelegate(MenuClose)
				});
			}
		}

		private void TrackHero()
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
			trackPlayer = true;
		}


		private void MenuClose()
		{
			AudioHelper.PostEvent("Play_CloseWindow");
			this.mainWindow.SetActive(false);
		}

		private void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
		{
			// The button panel is looked up by the control name "content-buttons".
			this.GetControl<UIContextButtonPanel>("content-buttons").SetupButtons(buttons, labels, callbacks);
		}

		#endregion

		#region PublicMethods

		/// <summary>
		/// metod for add some content to the map
		/// </summary>
		/// <param name="content">Content.</param>
		public bool AddContent(string id, UIMapContent content, int layer = 0, bool autoAddToMinimap = true)
		{
			// Does nothing for an id that is already present. Otherwise the layer is clamped, so 7
			// becomes 3 and -1 becomes 0. The content is set up on that layer's RectTransform. The
			// minimap receives a Clone, not the same object. The result is false on both paths, so
			// it does not say whether the item was added.
			if (!this.contentList.ContainsKey(id))
			{
				layer = Mathf.Clamp(layer, 0, layerCount - 1);
				content.Setup(layers[layer], this);
				content.SetLayer(layer);
				content.SetId(id);
				this.contentList.Add(id, content);

				if (autoAddToMinimap)
				{
					GameController.Service<UIWindowServices>().GetWindow<UIMinimapWindow>().GetControl<UIMinimap>().AddContent(id, content.Clone(), layer);
				}
			}
			return false;
		}

		public float GetScale()
		{
			return scale;
		}

		#endregion

		#region serialization

		public void Serialize(string path, Hashtable dtWorld)
		{
			Hashtable dtMap = new Hashtable();
			//icons
			Hashtable[] icons = new Hashtable[contentList.Count];
			int i = 0;
			foreach (KeyValuePair<string, UIMapContent> item in this.contentList)
			{
				if (item.Value.IsNeedToSave())
				{
					icons[i] = new Hashtable();
					item.Value.Serialize(icons[i]);
					i++;
				}
			}
			dtMap["icons"] = icons;
			dtWorld["uimap"] = dtMap;
		}

		public void Deserialize(string path, Hashtable dtWorld)
		{
			Hashtable dtMap = dtWorld["uimap"] as Hashtable;
			Hashtable[] icons = dtMap["icons"] as Hashtable[];

			// Each entry's "type" string is resolved through CodeLoader. The class's static
			// Deserialize, public or not, is then called with the entry's hashtable.
			foreach (Hashtable icon in icons)
			{
				if (icon != null)
				{
					string type = icon["type"] as string;
					Type content = CodeLoader.instance.LoadClass(type);
					MethodInfo method = content.GetMethod("Deserialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

					// UIMapContentSpot entries are skipped on load even if they were saved.
					if (content != typeof(UIMapContentSpot))
					{
						if (method != null)
						{
							UIMapContent add = method.Invoke(null, new object[] { icon }) as UIMapContent;
							// "layer" must be stored as a boxed int for this cast. Loaded items
							// also go to the minimap through AddContent's default.
							AddContent(icon["id"] as string, add, (int)icon["layer"]);
						}
					}
				}
			}
		}

		public void DeserializeFog(string p, Hashtable dtWorld)
		{
			// Fog state goes through warFog with the same path and hashtable, independently of the
			// icons.
			this.warFog.Load(p, dtWorld);
		}

		public void SerializeFog(string p, Hashtable dtWorld)
		{
			this.warFog.Save(p, dtWorld);
		}
		#endregion
		#region UTILS

		public void AddContentFull(string eType, Vector3 position, string guid, string minimapicon, int minimapiconLayer, bool scaled, bool mapStick)
		{
			UIMapContent content;
			// The scaled flag picks the scaled icon class. The guid doubles as the content id, so
			// a repeated guid is ignored.
			if (scaled)
			{
				content = new UIMapContentObjectScaledIcon(guid, minimapicon);
			}
			else
			{
				content = new UIMapContentObjectIcon(guid, minimapicon);
			}
			content.SetStick(mapStick);
			this.AddContent(guid, content, minimapiconLayer);
		}

		public void AddContentFromConfig(string eType, Vector3 position, string guid)
		{
			// Reads the "prefabs" row for eType. With no minimapicon nothing is added. The
			// defaults are layer 3, not scaled and not stuck.
			string minimapicon = GameController.instance.database.GetTable("prefabs").GetString(eType, "minimapicon", "");
			if (minimapicon != "")
			{
				int minimapiconLayer = GameController.instance.database.GetTable("prefabs").GetInt(eType, "minimapiconLayer", 3);
				bool scaled = GameController.instance.database.GetTable("prefabs").GetBool(eType, "scaled", false);
				bool mapStick = GameController.instance.database.GetTable("prefabs").GetBool(eType, "mapStick", false);

				UIMapContent content;
				if (scaled)
				{
					content = new UIMapContentObjectScaledIcon(guid, minimapicon);
				}
				else
				{
					content = new UIMapContentObjectIcon(guid, minimapicon);
				}

				content.SetStick(mapStick);
				this.AddContent(guid, content, minimapiconLayer);
			}
		}

		public void Remove(string id, bool autoRemoveMiniMap = true)
		{
			// Unknown ids are ignored. The content is destroyed before it leaves the dictionary,
			// and the minimap copy is removed by the same id.
			if (this.contentList.ContainsKey(id))
			{
				var content = this.contentList[id];
				content.Destroy();
				contentList.Remove(id);

				if (autoRemoveMiniMap)
				{
					GameController.Service<UIWindowServices>().GetWindow<UIMinimapWindow>().GetControl<UIMinimap>().Remove(id);
				}
			}
		}

		#endregion

	}
}
