/*
 * Makes a takeable quest creature whose behaviour tree pairs a beep line shown over it with
 * wandering. Awake builds the tree before the action machine, because MobActionBehaviour receives
 * rootTree. OnReset resets that tree. Taking the creature adds one configured item and destroys
 * it.
 */
using SydaVio.AI.Timeout;
using SydaVio.AI.Wandering;
using SydaVio.BTrees;
using SydaVio.Components;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Core;
using SydaVio.Interfaces;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.QuestEntity
{
    public class MechDrontEntity : EnemyEntity, IInteractable, ITakeable
    {
        public override void Awake()
        {
            base.Awake();
            // The beep branch is listed before AI_Wander. It is a sequence, so the text is shown
            // only after AI_Reload with 5 lets the sequence continue.
            BTRequestSelector rootNode = new BTRequestSelector(this,
                new BTSequence(this,
                    new AI_Reload(this, 5),
                    new BTConditionalNode(this,
                        (entity, node) =>
                        {
                            GameController.Service<TextOverCharacterService>().Show(entity, TranslationsDataBase.GetString("_MECHDRONT_BEEP"), 2);
                            // Returning true makes this node succeed, so showing the text
                            // completes the sequence.
                            return true;
                        }
                    )
                ),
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

        public void StopAction()
        {
            actionMachine.GetCurrentAction().OnStopRunning();
        }

        public bool IsInteractable()
        {
            return isEnabled && !isDeath;
        }

        /// <summary>
        /// The label is a translation key taken from config rather than fixed text.
        /// </summary>
        public string GetInteractLabel() { return TranslationsDataBase.GetString(config.GetString("interactLabel", "")); }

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
