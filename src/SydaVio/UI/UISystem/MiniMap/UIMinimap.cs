/*
 * Shows a rotating minimap centred on the player. Each frame it counter-rotates the content and
 * the sibling "ns" transform by the camera angle and shifts the content so the player's position
 * sits at the centre. World x/z positions map onto a square content area 2000 units wide through
 * worldFacade's world size. Markers are UIMapContent items kept by id and parented to one of four
 * layer transforms. They are updated together every 0.1 seconds.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.UI.UISystem.HeroWindow.Contents;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.MiniMap
{
    public class UIMinimap : UIControl, IMapInterface
    {
        /// <summary>
        /// Side length of the map content in UI units; the whole world spans this square.
        /// </summary>
        public const int contentSize = 2000;
        private const int layerCount = 4;

        ScrollRect scrollRect;
        RawImage backgroundImage;
        RectTransform content;
        RectTransform nsContent;
        Dictionary<string, UIMapContent> contentList;

        /// <summary>
        /// Zoom adds to this, and Awake calls Zoom(0), so the starting scale is 1.2.
        /// </summary>
        float scale = 1.2f;
        float updateEvery = 0.1f;
        /// <summary>
        /// Counts down to the next marker update; starting at 0 lets the first frame with a player
        /// update at once.
        /// </summary>
        float updateTime = 0f;
        RectTransform[] layers = new RectTransform[layerCount];

        public override void Awake()
        {
            base.Awake();

            backgroundImage = transform.FindChild("content/background").GetComponent<RawImage>();
            content = transform.FindChild("content").GetComponent<RectTransform>();
            nsContent = transform.parent.FindChild("ns").GetComponent<RectTransform>();
            scrollRect = GetComponent<ScrollRect>();
            contentList = new Dictionary<string, UIMapContent>();

            // Expects children named layer_0 to layer_3 under content.
            for (int i = 0; i < layers.Length; i++)
                layers[i] = content.FindChild("layer_" + i.ToString()).GetComponent<RectTransform>();

            Zoom(0f);
        }

        /// <summary>
        /// Zoom is relative: Zoom(0.3) from 1.2 gives a scale of 1.5.
        /// </summary>
        public void Zoom(float value)
        {
            scale += value;
            content.localScale = Vector3.one * scale;
        }

        public void SetBackgroundImage(Texture rtTexture)
        {
            backgroundImage.texture = rtTexture;
        }

        public void ProcessCameraRotation()
        {
            if (CameraEntity.current != null)
            {
                // The camera angle is in radians; it is converted to degrees and negated so the
                // map turns against the view.
                content.localRotation = Quaternion.Euler(0f, 0f, -CameraEntity.current.angle * Mathf.Rad2Deg);
                nsContent.localRotation = Quaternion.Euler(0f, 0f, -CameraEntity.current.angle * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// Centres on the origin: with world size 1000, (750, 250) normalises to (0.25, -0.25) and
        /// times 2000 gives (500, -500).
        /// </summary>
        public Vector2 WorldToMapWithoutRotation(float x, float z)
        {
            Vector2 worldSize = new Vector2(GameController.instance.worldFacade.worldSize, GameController.instance.worldFacade.worldSize);
            Vector2 normalized = new Vector2(x / worldSize.x, z / worldSize.y);
            normalized -= Vector2.one * 0.5f;
            Vector2 result = normalized;
            result *= contentSize;
            return result;
        }

        /// <summary>
        /// Centres as above, applies RotateAroundY with the content's z rotation in radians, then
        /// shifts back by 0.5 before scaling. The world centre (500, 500) in a world of 1000
        /// becomes (1000, 1000).
        /// </summary>
        public Vector2 WorldToMap(float x, float z)
        {
            Vector2 worldSize = new Vector2(GameController.instance.worldFacade.worldSize, GameController.instance.worldFacade.worldSize);
            Vector2 normalized = new Vector2(x / worldSize.x, z / worldSize.y);
            normalized -= Vector2.one * 0.5f;
            Vector2 result = normalized;
            result = Vector2Extensions.RotateAroundY(result, content.localRotation.eulerAngles.z * Mathf.Deg2Rad);
            result = (result + Vector2.one * 0.5f) * contentSize;
            return result;
        }

        /// <summary>
        /// Undoes the 0.5 shift from WorldToMap and scales by zoom, so the point lands at the
        /// centre once content moves by -pos. With scale 1.2 and WorldToMap (1500, 1000), pos is
        /// (0.25, 0) × 2400 = (600, 0), and content moves to (-600, 0).
        /// </summary>
        public void ShowPosition(float x, float z)
        {
            Vector2 pos = WorldToMap(x, z);
            pos /= contentSize;
            pos -= Vector2.one * 0.5f;
            pos *= contentSize * GetScale();
            content.localPosition = -pos;
        }

        /// <summary>
        /// With no player entity, nothing moves and the marker timer stays paused.
        /// </summary>
        public void Update()
        {
            if (GameController.instance.playerEntity != null)
            {
                ProcessCameraRotation();
                ShowPosition(GameController.instance.playerEntity.transform.position.x, GameController.instance.playerEntity.transform.position.z);

                updateTime -= Time.deltaTime;
                if (updateTime < 0f)
                {
                    foreach (KeyValuePair<string, UIMapContent> pair in contentList)
                        pair.Value.Update(this);

                    updateTime = updateEvery;
                }
            }
        }

        /// <summary>
        /// An id already present is left untouched and the new item is not set up. Layer is clamped
        /// to 0..3, so 7 goes to layer_3. The result is false in every case.
        /// </summary>
        public bool AddContent(string id, UIMapContent content, int layer = 0)
        {
            if (!contentList.ContainsKey(id))
            {
                layer = Mathf.Clamp(layer, 0, layerCount - 1);
                content.Setup(layers[layer], this);
                content.SetLayer(layer);
                content.SetId(id);
                contentList.Add(id, content);
            }

            return false;
        }

        public float GetScale()
        {
            return scale;
        }

        /// <summary>
        /// Destroys the item before removing it from the dictionary; unknown ids are ignored.
        /// </summary>
        public void Remove(string id)
        {
            if (contentList.ContainsKey(id))
            {
                UIMapContent item = contentList[id];
                item.Destroy();
                contentList.Remove(id);
            }
        }
    }
}
