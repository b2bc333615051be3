/*
 * Makes a pet enemy that does not respawn and that can be taken while enabled and alive, which
 * turns it into one inventory item named by its config.
 */
using SydaVio.AI.Timeout;
using SydaVio.AI.Wandering;
using SydaVio.BTrees;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Core;
using SydaVio.Interfaces;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using UnityEngine;
namespace SydaVio.Entities.Pets
{
    public class SimplePetEntity : EnemyEntity, SydaVio.Interfaces.IInteractable, SydaVio.Interfaces.ITakeable
    {
        public override void Awake()
        {
            base.Awake();
            isRespawnable = false;
        }

        public void StopAction()
        {
            // Assumes the action machine has a current action, and stops only that one.
            actionMachine.GetCurrentAction().OnStopRunning();
        }

        public bool IsInteractable()
        {
            return isEnabled && !isDeath;
        }

        public string GetInteractLabel() { return "!!!!!"; }

        public bool IsTakeable()
        {
            return isEnabled && !isDeath;
        }

        public override void OnInteract()
        { }

        public override void OnTake()
        {
            // Adds one item whose id comes from the "takeItem" config key, then destroys this
            // entity, so it can be taken only once.
            GameController.Service<InventoryService>().AddItem(config.GetString("takeItem", ""), 1, null);
            EntityFactory.Destroy(this);
        }
    }
}
