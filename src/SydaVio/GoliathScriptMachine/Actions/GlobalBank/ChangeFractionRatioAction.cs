/*
 * Reads the optional "demon", "fox" and "robot" values from this node. Each parsed amount is added
 * to the matching faction's reputation through ReputationService.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.Main.Interfaces;

namespace SydaVio.GoliathScriptMachine.Actions.GlobalBank
{
    public class ChangeFractionRatioAction : ScriptNode
    {
        public override void Do()
        {
            float value = 0.0f;            
            var fractionSrv = GameController.Service<ReputationService>();
            // Each key is handled on its own. An empty default or unparsable text skips only that
            // faction. The value parses as a float and is cast to int, which truncates toward
            // zero, so "2.9" adds 2 and "-1.5" adds -1.
            if(float.TryParse(GetValue("demon", ""), out value))
            {
                fractionSrv.ChangeReputation(ReputationService.eFraction.DAEMON, (int)value);
            }
            if (float.TryParse(GetValue("fox", ""), out value))
            {
                fractionSrv.ChangeReputation(ReputationService.eFraction.FOX, (int)value);                
            }
            if (float.TryParse(GetValue("robot", ""), out value))
            {
                fractionSrv.ChangeReputation(ReputationService.eFraction.ROBOT, (int)value);                
            }
        }
    }
}
