/*
 * Makes a stationary enemy that can duel, with a behaviour tree of returning home, looking at the
 * player and staying put. Unlike the pet version, it starts not ready and never schedules its own
 * readiness. One of the two ReadyToDuel overloads must be called before IsPlayable reports true.
 * StartDuel and EndDuel both clear readiness again, and killing any IDuelable ends the duel on
 * both sides.
 */
using SydaVio.AI.Moving;
using SydaVio.BTrees;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components;
using SydaVio.Entities.Enemies;
using SydaVio.Main.Interfaces;
using UnityEngine.UI;
using UnityEngine;

namespace SydaVio.Entities.specialEnemies
{
    public class DaemonsDrontEntity : EnemyEntity, IPlayable, IDuelable
    {
        /// <summary>
        /// False at start, so the entity is not offered for a duel until a ReadyToDuel call.
        /// </summary>
        private bool readyToDuel = false;
        private bool isPlay = false;

        public override void Awake()
        {
            base.Awake();
            BTRequestSelector rootNode = new BTRequestSelector(this,
                new AI_ReturnHome(this),
                new AI_LookAtPlayer(this),
                new AI_Stay(this)
            );

            rootTree = new BTree(this, rootNode);
            actionMachine = new CharacterActionMachine(new MobActionBehaviour(gameObject, rootTree));
        }

        /// <summary>
        /// Overload for a timer callback; it also marks the timer result complete.
        /// </summary>
        public void ReadyToDuel(TimerResult result)
        {
            readyToDuel = true;
            result.Complete();
        }

        public void ReadyToDuel()
        {
            readyToDuel = true;
        }

        public void StartDuel(GameEntity entity)
        {
            isPlay = true;
            readyToDuel = false;
            relationship.AddInstance("duelist", entity, 2000f);
        }

        public void EndDuel()
        {
            isPlay = false;
            readyToDuel = false;
            // No timer is queued here, so after a duel the entity stays unplayable until
            // ReadyToDuel is called again.
            relationship.ClearByType("duelist");
        }

        public override void OnReset()
        {
            base.OnReset();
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
    }
}
