/*
 * Makes a quest enemy driven by a behaviour tree with three branches: the iron jump sequence, then
 * the attack sequence, then wandering as the last entry. The tree is built before the action
 * machine that wraps it, and OnReset resets it. Unlike the other mechs, it offers no interact or
 * take.
 */
using SydaVio.AI.Wandering;
using SydaVio.BTrees;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Entities.Enemies;
using SydaVio.Interfaces;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.AI.Custom.RustyMech;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.QuestEntity
{
    public class RustyMechEntity : EnemyEntity
    {
        public override void Awake()
        {
            base.Awake();
            BTRequestSelector rootNode = new BTRequestSelector(this,
                new AI_IronJumpSequnce(this),
                new AI_RustyMechAttackSequence(this),
                new AI_Wander(this)
            );

            rootTree = new BTree(this, rootNode);
            actionMachine = new CharacterActionMachine(new MobActionBehaviour(gameObject, rootTree));
        }

        public override void OnReset()
        {
            base.OnReset();
            if (rootTree != null)
            {
                rootTree.Reset();
            }
        }

        /// <summary>
        /// Assumes a current action exists.
        /// </summary>
        public void StopAction()
        {
            actionMachine.GetCurrentAction().OnStopRunning();
        }
    }
}
