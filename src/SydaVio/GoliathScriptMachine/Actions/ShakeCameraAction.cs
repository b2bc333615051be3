/*
 * Shakes the current camera entity through the static CameraEntity.current reference.
 */
using SydaVio.Entities.Camera;
using SydaVio.Profile;
using SydaVio.QuestSystem;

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
