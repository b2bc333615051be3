/*
 * Keeps on-screen arrow icons that point toward world positions, grouped by guid, where one guid
 * can hold several icons told apart by sprite path. AddGuid takes a pooled UI object for each new
 * icon, and Remove disables it and hands it back to the pool. Every LateUpdate walks all icons and
 * AlignIcon places each one. An icon whose target is on screen floats above the target. Otherwise
 * it sits on a circle around the screen centre, pointing toward the target. The visibility flag,
 * quest tracking and a per-icon maximum distance can each hide an icon, and an icon's index within
 * its guid's list spaces stacked icons apart.
 */
using UnityEngine;
using SydaVio;
using System.Collections.Generic;
using SydaVio.Components;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.QuestSystem;
using SydaVio.Libs.Input;
using SydaVio.Helpers;
using SydaVio.Entities;
using SydaVio.Main.Helpers;
using SydaVio.UI;
using SydaVio.Profile;
using UnityEngine.UI;
using SydaVio.Main.Services;

namespace SydaVio.Services
{
	public class ArrowService : BaseService
	{
        /// <summary>
        /// Maps each guid to its icons. AddGuid keeps at most one icon per sprite path in a list,
        /// and Remove drops the key once its list is empty.
        /// </summary>
        private Dictionary<string, List<ArrowIcon>> mIcons;

        /// <summary>
        /// Read by AlignIcon every frame; when false, every icon's Image is disabled but its pooled
        /// object stays assigned.
        /// </summary>
        private bool isVisible = true;

        private ObjectPool mObjectPool;

        /// <summary>
        /// Shrinks the edge-circle radius per list index, so icon i sits 50*i pixels closer to the
        /// screen centre than icon 0.
        /// </summary>
        private const float offset = -50.0f;

        public ArrowService()
        {
            this.mIcons = new Dictionary<string, List<ArrowIcon>>();


            // Construction needs a scene object named UIArrowContainer with at least one child,
            // because that first child is handed to the pool's Setup together with 10.
            GameObject arrow_container = GameObject.Find("UIArrowContainer");

            mObjectPool = arrow_container.AddComponent<ObjectPool>();
            mObjectPool.Setup(arrow_container.transform.GetChild(0).gameObject, 10);
        }

        public void SetVisible(bool flag)
        {
            this.isVisible = flag;
        }

        /// <summary>
        /// The icon and its pooled object are created before the duplicate check, so a duplicate
        /// (same guid and same sprite path) costs one Fetch and an immediate Release and leaves
        /// nothing behind. A guid not seen before starts a new one-element list.
        /// </summary>
        public void AddGuid(string guid, float radius = 30, string image = "data/textures/icons/poi/arrow.png", bool rotate = true, float maxRadius = 200)
        {
            ArrowIcon icon = new ArrowIcon(guid, radius, GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(image), rotate, image, maxRadius);

            icon.assignedGameObject = mObjectPool.Fetch(true);
            icon.assignedGameObject.SetActive(true);
            icon.assignedGameObject.GetComponent<Image>().sprite = icon.GetSprite();
            icon.assignedImage = icon.assignedGameObject.GetComponent<Image>();

            if (this.mIcons.ContainsKey(guid))
            {
                for (int i = 0; i < this.mIcons[guid].Count; i++)
                {
                    if (this.mIcons[guid][i].spritePath == icon.spritePath)
                    {
                        icon.assignedGameObject.SetActive(false);
                        this.mObjectPool.Release(icon.assignedGameObject);
                        return;
                    }

                }

                this.mIcons[guid].Add(icon);
            }
            else
            {
                this.mIcons.Add(guid, new List<ArrowIcon> { icon });
            }
        }

        /// <summary>
        /// Guids that are not present are ignored. With no sprite, every icon of the guid is
        /// released and the key is dropped. With a sprite, only the first icon whose path matches
        /// is released, and the key is dropped if that leaves the list empty.
        /// </summary>
        public void Remove(string guid, string sprite = null)
        {
            if (this.mIcons.ContainsKey(guid))
            {
                if (string.IsNullOrEmpty(sprite))
                {
                    for (int i = 0; i < mIcons[guid].Count; i++)
                    {
                        var icon = mIcons[guid][i];
                        icon.assignedGameObject.SetActive(false);
                        this.mObjectPool.Release(icon.assignedGameObject);
                    }


                    this.mIcons.Remove(guid);
                }
                else
                {
                    for (int i = 0; i < this.mIcons[guid].Count; i++)
                    {
                        if (this.mIcons[guid][i].spritePath == sprite)
                        {
                            var icon = mIcons[guid][i];
                            icon.assignedGameObject.SetActive(false);
                            this.mObjectPool.Release(icon.assignedGameObject);
                            this.mIcons[guid].RemoveAt(i);
                            // Stopping after RemoveAt avoids indexing a list that has just
                            // shifted; AddGuid already prevents a second match.
                            break;
                        }

                    }

                    if (this.mIcons[guid].Count == 0)
                    {
                        this.mIcons.Remove(guid);
                    }
                }
            }
        }

        public override bool NeedLateUpdate()
        {
            return true;
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            // The index passed on is the icon's place within its guid's list, which offsets icons
            // that share a target.
            foreach (KeyValuePair<string, List<ArrowIcon>> item in this.mIcons)
            {
                for (int i = 0; i < item.Value.Count; i++)
                {
                    AlignIcon(item.Value[i], i);
                }
            }
        }

        public bool IsTrackByQuest(ArrowIcon icon)
        {
            return GameController.Service<QuestTracking>().IsTrackPosition(icon.GetPosition());
        }

        /// <summary>
        /// Works out a direction from the player to the target in camera-relative space, then shows
        /// the icon either over the on-screen target or at the screen edge. The final distance test
        /// decides whether the Image is enabled at all. A target whose position matches a
        /// quest-tracked position is hidden.
        /// </summary>
        public void AlignIcon(ArrowIcon icon, int i)
        {
            if (isVisible == false)
            {
                icon.assignedImage.enabled = false;
                return;
            }

            if (this.IsTrackByQuest(icon))
            {
                icon.assignedImage.enabled = false;
                return;
            }

            // Placing the target at the player's own height keeps the direction horizontal, so a
            // target above or below still yields a full unit vector, and the distance test below
            // ignores height.
            Vector3 players_floor_position = new Vector3(icon.GetPosition().x, GameController.instance.playerEntity.transform.position.y, icon.GetPosition().z);
            Vector3 diraction = (players_floor_position - GameController.instance.playerEntity.transform.position).normalized;
            // Rotating by the negative camera angle around Y undoes the camera's yaw; the world x
            // and z components then become screen x and y.
            diraction = diraction.RotateAroundY(-CameraEntity.current.angle);

            Vector3 result = new Vector3(diraction.x, diraction.z, 0.0f);

            Vector3 midPoint = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0);

            bool f = AlignRectTransformToScreen(icon.assignedImage.rectTransform);
            Vector3 sPos = Camera.main.WorldToScreenPoint(icon.GetPosition());
            // The target counts as visible only when it is in front of the camera (z > 0) and
            // strictly inside the pixel bounds. Otherwise f is true and the icon goes to the edge
            // circle.
            if (sPos.z > 0 && sPos.x > 0 && sPos.x < Screen.width &&
                sPos.y > 0 && sPos.y < Screen.height)
                {
                    f = false;
                }
                else
                {
                    f = true;
                }
            if (f)
            {
                icon.assignedImage.canvasRenderer.SetAlpha(f ? 1 : 0);

                // Screen.height / 2 is integer division. For a 1080-pixel-high screen, icon 0 sits
                // 540 - 20 = 520 pixels from the centre along the direction, icon 1 at 470 and
                // icon 2 at 420.
                icon.assignedImage.rectTransform.position = result * (Screen.height / 2 - 20 + offset * i) + midPoint;

                if (icon.GetRotate())
                {
                    // Atan2 gives the direction's angle from screen right, and subtracting 90
                    // degrees turns a sprite whose tip points up at zero rotation so that it faces
                    // the target.
                    icon.assignedImage.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(result.y, result.x) * Mathf.Rad2Deg - 90);
                }
                
            }
            else
            {
                // Icon i is raised 1 + i/2 world units above the target before projection, so icon
                // 0 sits 1 unit up and icon 2 sits 2 units up.
                icon.assignedImage.rectTransform.position = Camera.main.WorldToScreenPoint(icon.GetPosition() + Vector3.up * (1.0f + (i/2.0f)));

                if (icon.GetRotate())
                {
                    // A 180-degree turn makes an up-pointing sprite point down at the target below
                    // it.
                    icon.assignedImage.transform.rotation = Quaternion.Euler(0f, 0f, 180);
                }
            }
            

            // Applies in both branches. When the horizontal distance from the player reaches
            // maxRadius (200 by default), the icon is disabled even though it was positioned.
            icon.assignedImage.enabled = Vector3.Distance(players_floor_position, GameController.instance.playerEntity.transform.position) < icon.GetMaxRadius();
        }

        
        /// <summary>
        /// Treats the screen as a rectangle centred on the origin, the space anchoredPosition uses
        /// under a centre anchor, and shifts the rect back by however far each edge overshoots;
        /// returns whether any edge did. Example: at width 1920 the left bound is -960, so a rect
        /// whose left edge is at -1000 moves right by 40.
        /// </summary>
        private bool AlignRectTransformToScreen(RectTransform rectTransform)
        {
            bool oob = false;

            Rect rectToCheck = rectTransform.rect;
            rectToCheck.x += rectTransform.anchoredPosition.x;
            rectToCheck.y += rectTransform.anchoredPosition.y;

            Rect screenRect = new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);

            Vector3 delta = rectTransform.anchoredPosition;

            if (rectToCheck.xMin < screenRect.xMin)
            {
                oob = true;
                delta += Vector3.right * (screenRect.xMin - rectToCheck.xMin);
            }
            if (rectToCheck.xMax > screenRect.xMax)
            {
                oob = true;
                delta += Vector3.left * (rectToCheck.xMax - screenRect.xMax);
            }
            if (rectToCheck.yMin < screenRect.yMin)
            {
                oob = true;
                delta += Vector3.up * (screenRect.yMin - rectToCheck.yMin);
            }
            if (rectToCheck.yMax > screenRect.yMax)
            {
                oob = true;
                delta += Vector3.down * (rectToCheck.yMax - screenRect.yMax);
            }

            rectTransform.anchoredPosition = delta;

            return oob;
        }

    }
}
