/*
 * Script node that sets the UnitComponent radius of a loaded entity to the integer in "radius".
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;
using Apex.Units;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class ChangeRadiusByGuid: QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            int radius = 0;
            // TryParse leaves radius at 0 when the value is missing or not an integer, so bad
            // input sets a zero radius.
            int.TryParse(this.GetValueMeta("radius") as string, out radius);
            
            // Pending stream tasks are processed synchronously before the existence and loaded
            // checks below.
            GameController.instance.streamController.ProcessTasksSync(0,0);
            
            if(GameController.instance.streamController.IsGuidExists(guid))
            {
                if(GameController.instance.streamController.IsGuidLoaded(guid))
                {
                    GameEntity entity = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();
                    if (entity != null)
                    {
                        var com = entity.GetComponent<UnitComponent>();
                        if(com!=null)
                        {
                            com.radius = radius;
                        }
                    }
                }
            }
        }
    }
}
