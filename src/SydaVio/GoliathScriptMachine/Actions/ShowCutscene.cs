/*
 * Asks the cutscene service to show the cutscene named by the "name" metadata.
 */
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class ShowCutscene : QuestPackNode
    {
        public override void Do()
        {
            string cutsceneName = GetValueMeta("name") as string;

            Core.GameController.Service<CutSceneService>().Show(cutsceneName);
        }
    }
}
