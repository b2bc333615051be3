/*
 * A quest helper sequence that targets the hero, moves to it and then opens a configured dialogue
 * with this entity as the speaker. The dialogue step acts once in the READY state. It stops the
 * mover, shows the dialogue, succeeds immediately and puts the parent sequence to sleep for 10.
 */
using SydaVio.AI.Targeting;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Main.AI.RootMotion;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.AI.QuestHelpNodes
{
    public class QAI_MoveToAndStartDialogue : BTSequence
    {
        public QAI_MoveToAndStartDialogue(GameEntity entity) : base(entity, null)
        {
            childNodes = new BTNode[]
            {
                new AI_GetHeroTarget(entity),
                new AIRM_MoveToTarget(entity),
                new QAI_StartDialogue(entity),
            };
        
            SetParentToChilds();
        }
    }
    
    /// <summary>
    /// Only the first visit does anything; after the status becomes SUCCESS, later visits are
    /// ignored.
    /// </summary>
    internal class QAI_StartDialogue : BTNode
    {
        public QAI_StartDialogue(GameEntity entity) : base(entity, null)
        {
            
        }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                entity.GetComponent<IMover>().Stop();
                // The dialogue to show is read from this node's own "dialogue" config.
                string dialogue = GetConfigString("dialogue");
                
                GameController.Service<DialoguesService>().SetCurrentSpeaker(entity);
                GameController.Service<DialoguesService>().Show(null, dialogue, entity,null);
                status = BTStatus.NODE_SUCCESS;
                
                parent.Sleep(10f);
            }
        }
    }
}
