/*
 * A trap that closes on the first ITrappable that accepts it while open, pulls that entity to the
 * trap's position and plays a closing sound. Interacting with an open trap returns its item and
 * removes the trap. Interacting with a closed trap gives the trapped entity's item and removes
 * both. While the soft state is on, the trap listens for ENEMY_DEATH and removes itself when its
 * trapped entity dies.
 */
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Interfaces;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.Constructions
{
    public class TrapEntity : GameEntity, IInteractable, IEatable  
    {
        public enum eState
        {
            FREE,
            CLOSED
        }

        private eState state;

        private GameEntity trappedEntity;

        public override void Awake()
        {
            base.Awake();
            // Starts open with no trapped entity.
            OnReset();
        }

        public override void SetSoftState(bool state)
        {
            base.SetSoftState(state);

            // Detaching when the soft state turns off pairs with the attach when it turns on.
            if (!state) {
                GlobalEvents.DetachFromEvent("ENEMY_DEATH", OnEnemyDeath);
            } else {
                GlobalEvents.AttachToEvent("ENEMY_DEATH", OnEnemyDeath);
            }
        }

        private void OnEnemyDeath(string eventName, object[] objects)
        {
            // Only the entity held by this trap triggers removal.
            if ((objects[0] as GameEntity) == trappedEntity) {
                EntityFactory.Destroy(this);
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            SetState(eState.FREE);
            trappedEntity = null;
        }

        public void SetState(eState state)
        {
            this.state = state;
            // Child names come from config, and the FREE and CLOSED children are toggled opposite
            // to each other.
            transform.FindChild(config.GetString("freeTransform", "")).gameObject.SetActive(state == eState.FREE);
            transform.FindChild(config.GetString("closedTransform", "")).gameObject.SetActive(state == eState.CLOSED);
        }

        public override void OnTriggerEnter(Collider c)
        {
            if (state == eState.FREE) {
                ITrappable trap = c.gameObject.GetComponent(typeof(ITrappable)) as ITrappable;
                if (trap != null) {
                    // The trap closes only if TryTrap returns true, so the trappable object
                    // decides.
                    if (trap.TryTrap(this)) {
                        SetState(eState.CLOSED);
                        trappedEntity = c.gameObject.GetGameEntity();
                        trappedEntity.transform.position = transform.position;
                        cachedTransform.AudioPostEvent("Play_Trap_Close");
                    }
                }
            }

            // Base trigger handling runs whether or not anything was caught.
            base.OnTriggerEnter(c);
        }

        public override void OnInteract()
        {
            if(state == eState.FREE) {
                GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem(config.GetString("takeItem", ""), 1, null);
                EntityFactory.Destroy(this);
            } else {
                // The closed state relies on trappedEntity having been set in OnTriggerEnter.
                GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem(trappedEntity.config.GetString("takeItem", ""), 1, null);
                EntityFactory.Destroy(trappedEntity);
                EntityFactory.Destroy(this);
            }
        }

        public bool IsOpen()
        {
            return state == eState.FREE;
        }

        bool IInteractable.IsInteractable()
        {
            return true;
        }

        string IInteractable.GetInteractLabel()
        {
            return config.GetString("interactLabel", "");
        }

        /// <summary>
        /// Eatable only while open, and OnEat does nothing.
        /// </summary>
        public bool IsEatable()
        {
            return state == eState.FREE;
        }

        public void OnEat(GameEntity source)
        {
        }
    }
}
