/*
 * Makes a pet enemy that can be taken into the inventory and that switches between being ready to
 * duel and duelling. A "ReadyToDuel" timer, queued in Awake and again after each EndDuel, pairs
 * with the ReadyToDuel callback that re-arms duelling. StartDuel records the opponent under the
 * "duelist" relationship type, and killing any IDuelable ends the duel on both sides.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.Wandering;
using SydaVio.BTrees;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using UnityEngine.UI;
using UnityEngine;
using System;

namespace SydaVio.Entities.Pets
{
    public class DrontPetEntity : EnemyEntity, IPlayable, SydaVio.Interfaces.IInteractable, SydaVio.Interfaces.ITakeable, SydaVio.Main.Interfaces.IDuelable
    {
        private bool readyToDuel = true;
        private bool isPlay = false;

        public override void Awake()
        {
            base.Awake();
            // The delay is the config value (default 2) plus UnityEngine.Random.Range(0, 20),
            // whose int overload returns 0 to 19, so with the default it falls between 2 and 21.
            GetComponent<TimeManagerComponent>().Add("ReadyToDuel", (config.GetFloat("ReadyToDuelTimeout", 2f) + UnityEngine.Random.Range(0, 20)), "", "default");
            isRespawnable = false;
        }

        /// <summary>
        /// Timer callback that re-arms duelling and marks the timer result complete.
        /// </summary>
        public void ReadyToDuel(TimerResult result)
        {
            readyToDuel = true;
            result.Complete();
        }

        public void StartDuel(GameEntity entity)
        {
            isPlay = true;
            // While a duel runs, readyToDuel stays false until the timer queued in EndDuel fires.
            readyToDuel = false;
            relationship.AddInstance("duelist", entity, 2000f);
        }

        public void EndDuel()
        {
            isPlay = false;
            readyToDuel = false;
            relationship.ClearByType("duelist");
            // Cooldown before the next duel: it defaults to 10 here, against 2 plus a random part
            // in Awake.
            GetComponent<TimeManagerComponent>().Add("ReadyToDuel", config.GetFloat("ReadyToDuelTimeout", 10f), "", "default");
        }

        public override void OnReset()
        {
            base.OnReset();
            // No tree is built in this class, so the check skips the reset when none was assigned.
            if (rootTree != null)
            {
                rootTree.Reset();
            }
        }

        public bool IsPlayNow()
        {
            return isPlay;
        }

        public bool IsPlayable()
        {
            return readyToDuel;
        }

        public override void OnKillEntity(GameEntity entity)
        {
            IDuelable duelEntity = entity as IDuelable;
            if (duelEntity != null)//если убил дуэлянт
            {
                EndDuel();
                duelEntity.EndDuel();
                return;
            }
            base.OnKillEntity(entity);
        }

        public void StopAction()
        {
            actionMachine.GetCurrentAction().OnStopRunning();
        }

        public bool IsInteractable()
        {
            return isEnabled && !isDeath;
        }

        public string GetInteractLabel() { return "!!!!!!"; }

        public bool IsTakeable()
        {
            return isEnabled && !isDeath;
        }

        public override void OnInteract()
        { }

        public override void OnTake()
        {
            GameController.Service<InventoryService>().AddItem(config.GetString("takeItem", ""), 1, null);
            EntityFactory.Destroy(this);
        }
    }
}
