/*
 * Draws a world minimap inside a scrolling panel that can be zoomed and that rotates with the
 * camera. Icons are keyed by name, and AddIcon uses the entity GUID as the name. SetNewIcon
 * creates each icon either at once or by way of LoadQueue, which SpecialUpdate drains ten actions
 * at a time. Names and Sprites are parallel lists, so the same index refers to one icon. World x/z
 * coordinates become panel pixels through scale, which is the panel width divided by the world
 * size. Each frame, Update follows the camera angle, moves and scales the player marker, applies
 * mouse-wheel or gamepad zoom and panning, and recenters the scroll view on the player; Init, run
 * from Awake, must come first because it finds the child transforms and builds the collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.UI.UISystem.Base;
using SydaVio.Entities.Camera;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.Extensions;

namespace SydaVio.UI.UISystem.HeroWindow
{
    class UIMapControl : UIControl
    {
        GameObject group;
        RectTransform playerIcon, playerIconRotate, playerIconImage;
        /// <summary>
        /// Parallel to Sprites: Names[i] is the name of the icon at Sprites[i]. Contains,
        /// ToggleIcon, SetPos and RemoveIcon find an icon with a linear IndexOf, so the first entry
        /// wins if a name is added twice.
        /// </summary>
        private List<string> Names;
        private List<RectTransform> Sprites;
        /// <summary>
        /// Icons whose scale is set to the inverse of the zoom, so they keep a constant on-screen
        /// size. Dictionary.Add throws if a scaled name is added twice.
        /// </summary>
        private Dictionary<string, RectTransform> ScaledTransform;
        /// <summary>
        /// Converts world units to map pixels. For example, a panel 2048 wide over a world 4096
        /// wide gives 0.5, so world x = 1000 lands at 500 px.
        /// </summary>
        float scale;
        private RectTransform rotate;
        private RectTransform circle;
        /// <summary>
        /// Holds the instance whose Init ran last.
        /// </summary>
        public static UIMapControl inst;

        /// <summary>
        /// Deferred icon creations and removals, run first in, first out by SpecialUpdate.
        /// </summary>
        private Queue<Action> LoadQueue;
        const int coutn_load = 10;
        /// <summary>
        /// Counts SetNewIcon calls; its parity decides which icons are deferred.
        /// </summary>
        int count;

        public float ScrollSpeed = 0.01f;
        /// <summary>
        /// Last camera angle seen, in radians (the code converts it with Rad2Deg). Icons are
        /// re-rotated only when the angle differs from this value.
        /// </summary>
        float oldCameraAngle;
        public float rotateDelta = 90f;

        /// <summary>
        /// Hides the base Awake with new instead of overriding it; it still runs the base Awake
        /// before Init.
        /// </summary>
        public new void Awake()
        {
            base.Awake();
            Init();
        }

        public void Init()
        {
            rotate = transform.FindTransformByName("Rotate").GetComponent<RectTransform>();

            rotate.FindTransformByName("fogofwar").gameObject.AddComponent<UIWarFog>();

            circle = rotate.transform.FindTransformByName("Circle").GetComponent<RectTransform>();
            circle.gameObject.SetActive(false);

            group = rotate.transform.FindTransformByName("group").gameObject;
            playerIcon = rotate.transform.FindTransformByName("PlayerSymbol").GetComponent<RectTransform>();
            playerIconRotate = playerIcon.FindTransformByName("RotateBack").GetComponent<RectTransform>();
            playerIconImage = playerIcon.FindTransformByName("PlayerIcon").GetComponent<RectTransform>();
            // Computed once here from the current panel width and world size.
            scale = this.rotate.sizeDelta.x / GameController.instance.worldFacade.worldSize;

            LoadQueue = new Queue<Action>();
            Sprites = new List<RectTransform>(3000);
            Names = new List<string>(3000);
            ScaledTransform = new Dictionary<string, RectTransform>();

            inst = this;
            // Moves the player marker to the last sibling so it draws above the layer containers.
            PlayerUp();

            count = 0;
            // The starting zoom of 0.1 lies inside the 0.046 to 1 range that the zoom code clamps
            // to.
            this.rotate.localScale = new Vector2(0.1f, 0.1f);
        }

        void PlayerUp()
        {
            playerIcon.SetSiblingIndex(this.rotate.childCount - 1);
        }

        public bool Contains(string name)
        {
            return Names.IndexOf(name) >= 0;
        }

        public void EnabledCircle(float x, float y, float radius)
        {
            // The position and the radius are both converted to map pixels, and the sign of the
            // radius is dropped. For example, radius -20 at scale 0.5 gives the circle a local
            // scale of 10.
            circle.anchoredPosition = new Vector2(x, y) * scale;
            var r = Mathf.Abs(radius) * scale;
            circle.localScale = new Vector3(r, r);
            circle.gameObject.SetActive(true);
        }

        public void DisableCircle()
        {
            circle.gameObject.SetActive(false);
        }

        private void NewIcon(string name, int layer, bool scaled, bool upfogwar, bool unvisible, Sprite sprite, Vector2 pos, Color color)
        {
            if (Sprites == null || Names == null)
                return;

            // Для того чтобы иконки всегда оставались выше в иерархии всегда есть слои иконок
            // если в слое ничего нет, то можно его не задавать
            var layer_transform = rotate.FindTransformByName("Layer" + layer);

            // A layer number with no matching child falls back to Layer10.
            if (layer_transform == null)
                layer_transform = rotate.FindTransformByName("Layer10");

            var icon = new GameObject(name, typeof(RectTransform), typeof(Image));
            var icon_rt = icon.GetComponent<RectTransform>();
            // Icons above the fog sit directly under the rotating panel and are moved to its last
            // sibling, above the fog and the layers; all other icons go into their layer
            // container.
            if (!upfogwar)
                icon_rt.SetParent(layer_transform);
            else
                icon_rt.SetParent(rotate);

            icon_rt.anchorMax = icon_rt.anchorMin = Vector2.zero;
            // The icon takes the texture's pixel size, so it shows at the texture's native size
            // before any counter-scaling.
            icon_rt.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);

            // The panel is rotated by minus the camera angle, so this opposite rotation keeps the
            // icon upright on screen.
            if (CameraEntity.current != null)
                icon_rt.localRotation = Quaternion.Euler(0, 0, CameraEntity.current.angle * Mathf.Rad2Deg);

            var comp = icon.GetComponent<Image>();
            comp.sprite = sprite;
            comp.color = color;

            Sprites.Add(icon_rt);
            Names.Add(name);
            if (scaled)
                ScaledTransform.Add(name, icon_rt);

            // The icon is shifted left by half its width. For example, a 32-px texture at world
            // (100, 200) with scale 0.5 ends up at (50 - 16, 100) = (34, 100).
            Sprites[Sprites.Count - 1].anchoredPosition = pos * scale - new Vector2(icon_rt.sizeDelta.x/2, 0);

            icon_rt.localScale = new Vector3(1, 1, 1);

            if (upfogwar)
                icon_rt.SetSiblingIndex(rotate.childCount - 1);

            // Icons created with unvisible set start inactive; ToggleIcon can show them later.
            icon.SetActive(!unvisible);
        }

        public void SetActiveByEntityName(string name, bool visible)
        {
            // Looks up the storage with this name nearest to the world centre, reads its GUID and
            // toggles the icon named by that GUID.
            var obj = GameController.instance.streamController.FindNearestStorage(name,
                new Vector3(GameController.instance.worldFacade.centerVector.x, 0, GameController.instance.worldFacade.centerVector.y));

            if (obj == null)
            {
                Debug.LogWarning("Space storage not found, POI not enabled");
                return;
            }

            ToggleIcon(obj.GetString("GUID", ""), visible);
        }

        private void ToggleIcon(string guid, bool visible)
        {
            var ind = Names.IndexOf(guid);
            // A GUID that has no icon is ignored.
            if (ind >= 0 && ind < Sprites.Count)
                Sprites[ind].gameObject.SetActive(visible);
        }

        public void SetNewIcon(string name, int layer, bool scaled, bool upfogwar, bool unvisible, Sprite sprite, Vector2 pos, Color color)
        {
            if (LoadQueue == null)
            {
                LoadQueue = new Queue<Action>();
            }

            // Icons that are not above the fog are deferred on even counts and created at once on
            // odd counts. For calls 0, 1, 2 and 3, calls 0 and 2 are queued and calls 1 and 3 are
            // built now; fog-top icons also advance count.
            if (count % 2 == 0 && !upfogwar)
            {
                LoadQueue.Enqueue(() => { NewIcon(name, layer, scaled, upfogwar, unvisible, sprite, pos, color); });
            }
            else
            {
                NewIcon(name, layer, scaled, upfogwar, unvisible, sprite, pos, color);
            }

            count++;
        }

        public void SetPos(string name, Vector2 pos)
        {
            if (Sprites == null || Names == null)
                return;

            var ind = Names.IndexOf(name);
            if (ind < 0)
                return;

            // Unlike NewIcon, which uses half the icon's width, this uses a fixed 12-pixel offset;
            // a name that is not found is ignored.
            Sprites[ind].anchoredPosition = pos * scale - new Vector2(12, 0);
        }

        public void RemoveIcon(string name)
        {
            if (Sprites == null || Names == null)
                return;
            // Removal goes through the same FIFO queue, so it runs after any creation of the same
            // name queued earlier. The name is looked up only when the action runs.
            LoadQueue.Enqueue(() =>
            {
                var ind = Names.IndexOf(name);
                if (ind < 0)
                    return;

                GameObject.Destroy(Sprites[ind].gameObject);
                if (ScaledTransform.ContainsKey(name))
                    ScaledTransform.Remove(name);

                Sprites.RemoveAt(ind);
                Names.RemoveAt(ind);
            });
        }

        public override bool NeedSpecialUpdate()
        {
            if (LoadQueue != null)
                return LoadQueue.Count > 0;
            return false;
        }

        public override void SpecialUpdate()
        {
            if (LoadQueue.Count > 0)
            {
                // Runs at most coutn_load actions per call; for example, 25 queued actions take
                // three calls (10, 10, 5).
                for (int i = 0; i < coutn_load; i++)
                {
                    if (LoadQueue.Count > 0)
                    {
                        var action = LoadQueue.Dequeue();
                        action();
                    }
                }
            }
        }

        public void Update()
        {
            if (group.activeInHierarchy && GameController.instance.playerEntity != null)
            {
                // Icons are re-rotated only when the exact float angle changes, not every frame.
                if (oldCameraAngle != CameraEntity.current.angle)
                {
                    oldCameraAngle = CameraEntity.current.angle;
                    ChangeRotation();
                }

                var playerPosition = GameController.instance.playerEntity.transform.position;
                var x = playerPosition.x*scale;
                var y = playerPosition.z*scale;

                rotate.rotation = Quaternion.Euler(0, 0, -CameraEntity.current.angle * Mathf.Rad2Deg);

                if (Input.mouseScrollDelta.y != 0)
                {
                    // Each wheel step changes the zoom by ScrollSpeed, clamped to 0.046 to 1. For
                    // example, 0.1 plus one step of 0.01 gives 0.11.
                    float val = rotate.localScale.x + Input.mouseScrollDelta.y * ScrollSpeed;

                    if (val < 0.046f)
                        val = 0.046f;
                    if (val > 1f)
                        val = 1f;
              
                    rotate.localScale = new Vector2(val, val);
                    foreach (var t in ScaledTransform.Keys)
                    {
                        // Sets the inverse scale: at zoom 0.2, scaled icons get 5, which cancels
                        // the panel scale.
                        ScaledTransform[t].localScale = new Vector2(1f / rotate.localScale.x, 1f / rotate.localScale.y);
                    }
                }

                if (playerIcon != null)
                {
                    // The marker's arrow child turns by minus the player's yaw, while its image
                    // counters the camera angle; the whole marker is counter-scaled so its size
                    // stays fixed.
                    playerIcon.anchoredPosition = new Vector2(x, y);
                    var angle = -GameController.instance.playerEntity.transform.rotation.eulerAngles.y;
                    playerIconRotate.localRotation = Quaternion.Euler(0, 0, angle);
                    playerIconImage.localRotation = Quaternion.Euler(0, 0, CameraEntity.current.angle * Mathf.Rad2Deg);
                    playerIcon.localScale = new Vector2(1 / rotate.localScale.x, 1 / rotate.localScale.y);
                }
            }

            // Gamepad controls apply only while focused: the right button closes the window, the
            // top button recenters the view, the left stick pans and look.z zooms at twice the
            // wheel rate.
            if (isFocus && GameController.instance.inputService.IsGamepad())
            {
                if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
                {
                    this.mainWindow.SetActive(false);
                }

                var scroll = GetComponent<ScrollRect>();

                if (GameController.instance.inputService.TopButtonWasPressed("herowindow"))
                {
                    scroll.horizontalNormalizedPosition = 0.5f;
                    scroll.verticalNormalizedPosition = 0.5f;
                }

                var dir = GameController.instance.inputService.LeftStickValues("herowindow");
                var look = GameController.instance.inputService.GetLookValue("herowindow");

                if (dir.magnitude > 0)
                {
                    // Normalized scroll positions stay within 0 to 1. A full stick for 0.016 s
                    // moves the view by 0.0016.
                    scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition + Time.deltaTime * (dir.x / 10));
                    scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + Time.deltaTime * (dir.z / 10));
                }

                // ZOOM
                if (look.z != 0)
                {
                    float val = rotate.localScale.x + look.z * ScrollSpeed * 2;

                    if (val < 0.046f)
                        val = 0.046f;
                    if (val > 1f)
                        val = 1f;

                    rotate.localScale = new Vector2(val, val);
                    foreach (var t in ScaledTransform.Keys)
                    {
                        ScaledTransform[t].localScale = new Vector2(1f / rotate.localScale.x, 1f / rotate.localScale.y);
                    }
                }
            }

            // отцентровываем на иконке при смене позиции игрока
            if (GameController.instance.playerEntity != null && GameController.instance.playerEntity.transform.hasChanged)
            {
                var scroll = GetComponent<ScrollRect>();

                if (playerIcon != null && scroll != null)
                {
                    ScrollRectHelper.CenterOn(scroll, playerIcon);
                }
            }
        }

        public void ChangeRotation()
        {
            if (Sprites != null)
            {
                for (int i = 0; i < Sprites.Count; i++)
                {
                    Sprites[i].localRotation = Quaternion.Euler(0, 0, CameraEntity.current.angle * Mathf.Rad2Deg);
                }
            }
        }

        public void OnActivateTab()
        {
            mainWindow.SetFocus(this);

            // Reapplies the counter-scale so scaled icons match the zoom kept from an earlier
            // session.
            foreach (var t in ScaledTransform.Keys)
            {
                ScaledTransform[t].localScale = new Vector2(1f / rotate.localScale.x, 1f / rotate.localScale.y);
            }
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            if (flag)
            {
                var scroll = GetComponent<ScrollRect>();

                if (playerIcon != null && scroll != null)
                {
                    for (int i = 0; i < 100.0f; i++) 
                        ScrollRectHelper.CenterOn(scroll, playerIcon);
                }
            }
        }

        public override void SetFocus(bool flag)
        {
            base.SetFocus(flag);
            if (flag)
            {
                UpdateContextButtons();
            }
        }

        private void UpdateContextButtons()
        {
            if (GameController.instance.inputService.IsGamepad())
            {
                // The gamepad shows four hints paired by index; otherwise the panel is cleared.
                SetupContextButtons(new string[] {"ls", "rs", "1", "2"}, new string[] {"_MENU_MOVE", "_MENU_ZOOM", "_MENU_CENTER_HERO", "_MENU_CLOSE"});
            }
            else
            {
                SetupContextButtons(new string[] { }, new string[] { });
            }
        }

        public void SetupContextButtons(string[] buttons, string[] labels)
        {
            UIContextButtonPanel contextButtonControl = GetControl<UIContextButtonPanel>("content-buttons");
            contextButtonControl.SetupButtons(buttons, labels, null);
        }

        public void AddIcon(string eType, Vector3 position, string guid)
        {
            // The row eType in the prefabs table supplies the icon's settings; an empty
            // minimapicon adds nothing.
            var icon_name = GameController.instance.database.GetTable("prefabs").GetString(eType, "minimapicon", "");

            if (icon_name != "")
            {
                var icon_layer = GameController.instance.database.GetTable("prefabs").GetInt(eType, "minimapiconLayer", 0);
                var icon_color = GameController.instance.database.GetTable("prefabs").GetColor(eType, "minimapiconColor", Color.white);

                // This value is passed as the unvisible argument, so such icons start hidden.
                var noLoadQueue = GameController.instance.database.GetTable("prefabs").GetBool(eType, "minimapiconNoPreload", false);

                SetNewIcon(guid,
                    icon_layer,
                    GameController.instance.database.GetTable("prefabs").GetBool(eType, "scaled", false),
                    GameController.instance.database.GetTable("prefabs").GetBool(eType, "minimapFogUp", false),
                    noLoadQueue,
                    GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(icon_name),
                    new Vector2(position.x, position.z),
                    icon_color);
            }
        }

    }
}
