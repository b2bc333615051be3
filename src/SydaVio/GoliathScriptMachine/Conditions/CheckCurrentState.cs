/*
 * Compares the machine's "STATE" meta value with this node's "state" value and inverts the answer
 * when the node's "Not" value is the string "true".
 */
using System;


using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Components.Character;
using SydaVio.Entities;

namespace SydaVio.GoliathScriptMachine.Conditions
{
	public class CheckCurrentState : ScriptNode
    {
        public override bool Check()
        {
            bool isHave = false;
            string state = GetMeta("STATE") as string;
            string targetState = GetValueMeta("state") as string;

            // Both sides are upper-cased, so "idle" and "IDLE" match.
            isHave = (state.ToUpper() == targetState.ToUpper());

            if (GetValue("Not", "") == "true")
            {
                return !isHave;
            }
            else
            {
                return isHave;
            }
        }
    }
}
