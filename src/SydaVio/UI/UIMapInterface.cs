/*
 * Draws the world map as a tabbed window: icons are created, moved and removed by name, and the
 * player marker, zoom and rotation are updated every frame. Icon creation and removal are queued
 * and replayed at most ten per frame in Update, so they run in the order they were requested.
 * Sprites and Names are parallel lists, where index i in one matches index i in the other.
 * ScaledTransform holds the subset of icons that keep a constant on-screen size while zooming. The
 * whole map lives under the "Rotate" child, which Toggle activates or deactivates.
 */
#region

using System;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Services;
using SydaVio.UI.Interfaces;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SydaVio.UI
{
    internal class UIMapInterface : MonoBehaviourService, ITabbedWindow
    {
        #region

        /// <summary>
        /// Zoom change per unit of mouse wheel delta; with 0.01 one wheel notch moves the map scale
        /// from 0.50 to 0.51.
        /// </summary>
        public float ScrollSpeed = 0.01f;
        public float rotateDelta = 90f;

        #endregion

        #region

        private GameObject group;
        private UnityEngine.RectTransform playerIcon;
        private UnityEngine.RectTransform playerIconRotate;
        private UnityEngine.RectTransform playerIconImage;
        /// <summary>
        /// Parallel to Sprites: the name at index i belongs to the icon at the same index, and both
        /// lists are always added to and removed from together.
        /// </summary>
        private List<string> Names;
        private List<UnityEngine.RectTransform> Sprites;
        /// <summary>
        /// Icons registered here get the inverse of the map zoom as their scale, so they keep their
        /// size on screen.
        /// </summary>
        private Dictionary<string, UnityEngine.RectTransform> ScaledTransform;
        private float scale; //масштаб

        private RectTransform rotate;

        public static UIMapInterface inst;

        public void Awake()
        {
            // The "Rotate" child must be found first, because LoadCanvas calls Toggle, which uses
            // it.
            rotate = transform.FindChild("Rotate").GetComponent<RectTransform>();
            rotate.FindChild("fogofwar").gameObject.AddComponent<UIWarFog>();
            group = rotate.transform.FindChild("group").gameObject;
            playerIcon = rotate.transform.FindChild("PlayerSymbol").GetComponent<RectTransform>();
            playerIconRotate = playerIcon.FindChild("RotateBack").GetComponent<RectTransform>();
            playerIconImage = playerIcon.FindChild("PlayerIcon").GetComponent<RectTransform>();
            // Map units per world unit, e.g. a map 1024 wide over a world of 2048 gives 0.5, so
            // world x = 100 lands at map x = 50.
            scale = rotate.sizeDelta.x/GameController.instance.worldFacade.worldSize; //масштаб
            LoadCanvas();
            LoadQueue = new Queue<Action>();
            Sprites = new List<RectTransform>(3000);
            Names = new List<string>(3000);
            ScaledTransform = new Dictionary<string, RectTransform>();
            inst = this;
        }

        /// <summary>
        /// Moves the player marker to the last sibling of the rotating map so it is drawn above
        /// every icon.
        /// </summary>
        public void PlayerUp()
        {
            playerIcon.SetSiblingIndex(rotate.childCount - 1);
        }

        /// <summary>
        /// Only sees icons already created by Update, not ones still waiting in LoadQueue.
        /// </summary>
        public bool Contains(string name)
        {
            return Names.IndexOf(name) >= 0;
        }

        /// <summary>
        /// Runs from LoadQueue; parents the icon to "Layer&lt;layer&gt;", sizes it to the sprite
        /// texture in pixels, turns it with the camera and appends it to both parallel lists.
        /// </summary>
        private void NewIcon(string name, int layer, bool scaled, Sprite sprite, Vector2 pos, Color color)
        {
            if (Sprites == null || Names == null)return;
            // Создаём новый объект
            var par = rotate.FindChild("Layer" + layer);
            // An unknown layer number falls back to "Layer10".
            if (par == null) par = rotate.FindChild("Layer10");
            var chObj = new GameObject(name, //
                typeof (RectTransform), typeof (Image));
            var rect = chObj.GetComponent<RectTransform>();
            // Задаём родительский объект, для того, чтобы попасть в Canvas
            rect.SetParent(par);
            // Задаём позицию на Canvas
            rect.anchorMax = rect.anchorMin = Vector2.zero;
            rect.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);
            if (CameraEntity.current != null)
                rect.localRotation = Quaternion.Euler(0, 0, CameraEntity.current.angle * 57.29578f);
            var image = chObj.GetComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            Sprites.Add(rect);
            Names.Add(name);
            if (scaled)ScaledTransform.Add(name, rect);
            // Places the icon at world position times scale, shifted left by half its width.
            Sprites[Sprites.Count - 1].anchoredPosition = pos*scale - new Vector2(rect.sizeDelta.x/2f, 0);
            rect.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Only queues the creation; the icon exists after a later Update drains the queue.
        /// </summary>
        public void SetNewIcon(string name, int layer, bool scaled, Sprite sprite, Vector2 pos, Color color)
        {
            LoadQueue.Enqueue(() => { NewIcon(name, layer, scaled, sprite, pos, color); });
        }

        /// <summary>
        /// Acts immediately, not through the queue, so it does nothing for an icon still queued;
        /// with duplicate names IndexOf moves only the first one.
        /// </summary>
        public void SetPos(string name, Vector2 pos)
        {
            if (Sprites == null || Names == null)return;
            var i = Names.IndexOf(name);
            if (i < 0)return;
            Sprites[i].anchoredPosition = pos*scale - new Vector2(12, 0);
        }

        /// <summary>
        /// Queued so that it runs after any earlier queued creation of the same name; the last two
        /// RemoveAt calls keep the two lists aligned.
        /// </summary>
        public void RemoveIcon(string name)
        {
            if (Sprites == null || Names == null)return;
            LoadQueue.Enqueue(() =>
            {
                var i = Names.IndexOf(name);
                if (i < 0)return;
                DestroyImmediate(Sprites[i].gameObject);
                if (ScaledTransform.ContainsKey(name))ScaledTransform.Remove(name);
                Sprites.RemoveAt(i);
                Names.RemoveAt(i);
            });
        }

        private Queue<Action> LoadQueue;
        /// <summary>
        /// Maximum number of queued icon actions run per frame; 25 queued actions finish over three
        /// frames (10, 10, 5).
        /// </summary>
        private const int coutn_load = 10;

        public override void Update()
        {
            if (LoadQueue.Count > 0)
            {
                for (int i = 0; i < coutn_load; i++)
                {
                    if (LoadQueue.Count > 0)
                    {
                        LoadQueue.Dequeue().Invoke();
                    }
                }
            }
            // The queue is drained even while the map is hidden, but marker, zoom and rotation
            // updates need a visible map and a player.
            if (!group.activeInHierarchy || GameController.instance.playerEntity == null)
                return;
            // Icons are re-rotated only when the camera angle has changed since the last frame.
            if (oldCameraAngle != CameraEntity.current.angle)
            {
                oldCameraAngle = CameraEntity.current.angle;
                ChangeRotation();
            }
            // Устанавливаем иконку текущей позиции персонажа на карте
            var pos = GameController.instance.playerEntity.transform.position;
            var px = pos.x*scale;
            var py = pos.z*scale;
            // The map turns opposite to the camera so that it matches the view direction.
            rotate.rotation = Quaternion.Euler(0, 0, -CameraEntity.current.angle*57.29578f);

            // Если была прокрутка, то масштабируем
            if (Input.mouseScrollDelta.y != 0)
            {
                // Zoom is clamped to 0.046..1; e.g. scale 0.5 and a wheel delta of 1 give 0.51.
                var s = rotate.localScale.x + Input.mouseScrollDelta.y*ScrollSpeed; //последняя цифра - скорость движения карты
                if (s < 0.046f)s = 0.046f;
                if (s > 1f) s = 1f;
                rotate.localScale = new Vector2(s, s);
                foreach (var key in ScaledTransform.Keys)
                {
                    ScaledTransform[key].localScale = new Vector2(1f/rotate.localScale.x,
                        1f/rotate.localScale.y);
                }
            }
            if (playerIcon != null)
            {
                playerIcon.anchoredPosition = new Vector2(px, py);
                // RotateBack shows the player's yaw, while the image inside is counter-rotated by
                // the camera angle.
                var angleY = -GameController.instance.playerEntity.transform.rotation.eulerAngles.y;
                playerIconRotate.localRotation = Quaternion.Euler(0, 0, angleY);
                playerIconImage.localRotation = Quaternion.Euler(0, 0, CameraEntity.current.angle*57.29578f);
                playerIcon.localScale = new Vector2(1f/rotate.localScale.x, 1f/rotate.localScale.y);
            }
        }

        public void ChangeRotation()
        {
            if (Sprites == null) return;
            for (int i = 0; i < Sprites.Count; i++)
            {
                Sprites[i].localRotation = Quaternion.Euler(0, 0, CameraEntity.current.angle*57.29578f);
            }
        }

        private float oldCameraAngle = 0;

        #endregion

        #region Реализация интерфейса окна

        /// <summary>
        /// Mirrors the last value passed to Toggle.
        /// </summary>
        public bool isVisible;

        public bool RequestClose()
        {
            return true;
        }

        public void LoadCanvas()
        {
            Toggle(false);
        }

        /// <summary>
        ///     Переключает видимость окна
        /// </summary>
        public void Toggle(bool flag)
        {
            // Hides through the CanvasGroup (invisible, not interactable, no raycasts) and also
            // deactivates the map root, which stops Update's map work.
            var cg = GetComponent<CanvasGroup>();
            cg.alpha = (flag ? 1 : 0);
            cg.interactable = flag;
            cg.blocksRaycasts = flag;
            rotate.gameObject.SetActive(flag);
            isVisible = flag;
        }

        public bool Close()
        {
            Toggle(false);
            return true;
        }

        public bool Open()
        {
            Toggle(true);
            return true;
        }

        #endregion
    }
}
