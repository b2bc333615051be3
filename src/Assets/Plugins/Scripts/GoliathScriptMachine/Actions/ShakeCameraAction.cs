using SydaVio.Entities.Camera;
using SydaVio.Profile;
using SydaVio.QuestSystem;
using QuestProject;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class ShakeCameraAction : QuestPackNode
    {
        public override void Do()
        {
            CameraEntity.current.Shake();
        }
    }
}
