/*
 * Script node that pushes the tutorial card named by "name" to the tutorial narrative service and
 * skips empty or missing names.
 */
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions
{
    public class PushTutorialCard : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            var name = this.GetValueMeta("name") as string;
            if(!string.IsNullOrEmpty(name))
            {
               GameController.Service<TutorialNarrativeService>().PushCard(name);
            }
        }
    }
}
