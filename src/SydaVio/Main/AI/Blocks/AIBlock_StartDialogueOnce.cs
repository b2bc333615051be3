/*
 * Leaf that, on its first run, makes this entity the current speaker and shows the configured
 * dialogue, then marks dialogueStarted in the parent's storage. Later runs with the flag set just
 * succeed.
 */
using SydaVio.DialogueSystem;
using SydaVio.BTrees;
using SydaVio.Core;


namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_StartDialogueOnce : BTNode
    {
        public AIBlock_StartDialogueOnce(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                var dialogueStarted = parent.storage.ContainsKey("dialogueStarted");
                if (!dialogueStarted)
                {
                    var dialogueName = GetConfigString("dialogue");

                    GameController.Service<DialoguesService>().SetCurrentSpeaker(entity);
                    GameController.Service<DialoguesService>().Show(null, dialogueName, entity);

                    // The flag lives in the parent's storage, so another StartDialogueOnce under
                    // the same parent is suppressed as well.
                    parent.storage.Add("dialogueStarted", true);
                }

                status = BTStatus.NODE_SUCCESS;
            }
        }
    }
}
