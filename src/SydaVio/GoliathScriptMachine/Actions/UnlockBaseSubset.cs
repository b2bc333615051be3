/*
 * Looks up the named subset with "Base", marks it fully opened and unlocked, and then completes
 * that base subset through the character task service.
 */
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class UnlockBaseSubset : QuestPackNode
    {
        public override void Do()
        {
            string set = GetValueMeta("set") as string;
            var subset = Core.GameController.Service<SydaVio.Services.CharacterTaskService>().GetSubSetByName(set, "Base");
            subset.isFullyOpened = true;
            subset.isLocked = false;
            Core.GameController.Service<SydaVio.Services.CharacterTaskService>().CompleteBaseSubSet(set);
        }
    }
}
