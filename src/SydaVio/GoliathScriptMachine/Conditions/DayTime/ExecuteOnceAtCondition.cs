/*
 * Works as a repeating timer kept in the machine's global context. The first check stores a base
 * time and passes only if startrun is "true". Later checks pass once at least the configured
 * seconds of game time have passed since the base, and then move the base to the current time. Not
 * inverts the result.
 */
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services.Craft;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Conditions.DayTime
{
    public class ExecuteOnceAtCondition : QuestPackNode
    {
        public override bool Check()
        {
            bool result = false;
            int test_cycle_time = int.Parse(GetValueMeta("seconds") as string);
            int cycle_start = 0;
            int.TryParse(GetValueMeta("starttime") as string, out cycle_start);
            // The timer is keyed by the node id, so nodes with distinct ids keep separate timers.
            string id_helper_key = GetNodeId()+"_timeout_helper";            
            if ( parent_machine.globalContext.ContainsKey(id_helper_key) ) {
                int old_time = int.Parse(parent_machine.globalContext[id_helper_key]);
                if ( Mathf.FloorToInt(GameController.instance.gameTime) - old_time >= test_cycle_time ) {
                    result=true;
                    parent_machine.globalContext[id_helper_key] = Mathf.FloorToInt(GameController.instance.gameTime).ToString();
                }

            }else{
                if (this.GetValueMeta("startrun") as string == "true") result = true;
                // Backdating by starttime shortens the first wait: with seconds 60, starttime 20
                // and game time 100, the stored base is 80, so the first timed pass comes at game
                // time 140.
                parent_machine.globalContext[id_helper_key] = Mathf.FloorToInt(GameController.instance.gameTime-(cycle_start)).ToString();
            }

            if (this.GetValue("Not", "") == "true") { return !result; } else { return result; }
        }
    }
}
