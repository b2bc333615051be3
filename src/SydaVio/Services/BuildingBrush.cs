/*
 * A placement preview for a construction. It wraps a draft object that follows the mouse over the
 * terrain, or moves with the gamepad, stays within a radius of the player, and can be rotated.
 * Start pushes the "building" input frame and passes the restriction string to the DraftEntity.
 * Update returns true once placement is confirmed or cancelled, after which the owner is expected
 * to call Stop, which destroys the draft and removes the input frame. Confirming creates the
 * result entity with the draft's position and rotation; cancelling returns the item to the
 * inventory.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Entities.Constructions;
using SydaVio.Profile;
using SydaVio.Entities;
using SydaVio.Libs.Input;
using SydaVio.Helpers;
using SydaVio.Components.ControlSystem;

namespace SydaVio.Services
{
    public class BuildingBrush
    {
        /// <summary>
        /// Pushed in Start and removed in Stop. Confirm and cancel input is read only for this
        /// layer.
        /// </summary>
        public const string input_layer = "building";

        public const float rotate_speed = 100;

        public const float gamepad_move_speed_c = 10;

        protected GameObject m_GameObject;

        string m_Result;
        string m_Restrictions;
        string m_ReturnItem;

        float m_TimeStarted;

        /// <summary>
        /// Update keeps the draft within this distance of the player.
        /// </summary>
        float m_PlayerRadius = 15;

        public BuildingBrush(GameObject obj, string result, string restrictions, string returnItem)
        {
            m_GameObject = obj;

            // The draft starts 2 units in front of the player.
            m_GameObject.transform.position = GameController.instance.playerEntity.cachedTransform.position + GameController.instance.playerEntity.cachedTransform.forward * 2.0f;
            m_Result = result;
            m_Restrictions = restrictions;
            m_ReturnItem = returnItem;
        }

        public virtual void Start()
        {
            GameController.instance.inputService.PushFrame(input_layer);

            m_TimeStarted = GameController.instance.gameTime;

            m_GameObject.GetComponent <DraftEntity>().SetRestrictions(m_Restrictions);
        }

        public virtual void Stop()
        {
            EntityFactory.Destroy(m_GameObject.GetComponent<BaseEntity>(), false);
            GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().lockTime = 0.1f;
            GameController.instance.inputService.RemoveFrame(input_layer);

        }

        public virtual void OnCancel()
        {
            GameController.Service<InventoryService>().AddItem(m_ReturnItem, 1, null, "inventory", true, true);
        }

        public virtual bool Update()
        {
            // During the first 0.2 seconds of game time after Start, no input is read and the
            // brush reports that it is not finished.
            if (GameController.instance.gameTime - m_TimeStarted < 0.2f)
                return false;
            
            Vector3 pos;

            if (GameController.instance.inputService.IsGamepad())
            {
                pos = m_GameObject.transform.position + InputService.adaptiveControll.MoveBuilding() * gamepad_move_speed_c * Time.deltaTime;
            }
            else
            {
                pos = RaycastHelper.RaycastTerrain(Input.mousePosition);
            }
            
            // A point farther than 15 units away is pulled back along the direction with its
            // height removed, to exactly 15 units at the player's height. Example: a point 20
            // units due east ends up 15 units east of the player.
            if (Vector3.Distance(pos, GameController.instance.playerEntity.cachedTransform.position) > m_PlayerRadius)
            {
                Vector3 dir = pos - GameController.instance.playerEntity.cachedTransform.position;
                dir.y = 0;
                dir.Normalize();

                pos = GameController.instance.playerEntity.cachedTransform.position + dir * m_PlayerRadius;
            }

            m_GameObject.transform.position = pos;

            float rotateMove = InputService.adaptiveControll.RotateBuilding();

            if (Mathf.Abs(rotateMove) > 0.0f)
            {
                m_GameObject.transform.Rotate(Vector3.up, rotateMove * Time.deltaTime * rotate_speed);
            }

            // Confirming while the draft is locked falls through to the cancel check. A successful
            // placement returns true without calling OnCancel, so the item is not given back.
            if(InputService.adaptiveControll.BuildingConfirm(input_layer))
            {
                if (CanPlace())
                {
                    BaseEntity entity = EntityFactory.Create(m_Result, m_GameObject.transform.position);
                    entity.cachedTransform.rotation = m_GameObject.transform.rotation;

                    // Only drafts restricted to "base" are registered with PlayerBaseService.
                    if(m_Restrictions == "base")
                    {
                        GameController.Service<PlayerBaseService>().AddNewEntity(entity);
                    }

                    return true;
                }
            }
            
            bool cancel = GameController.instance.inputService.GetKeyDown(KeyCode.Escape, input_layer) || InputService.adaptiveControll.BuildingCancel(input_layer);

            if (cancel)
            {
                OnCancel();
            }

            return cancel;
        }

        public virtual bool CanPlace()
        {
            return !m_GameObject.GetComponent<DraftEntity>().IsLocked();
        }
    }
}
