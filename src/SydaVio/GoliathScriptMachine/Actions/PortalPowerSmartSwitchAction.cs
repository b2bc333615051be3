/*
 * Script node that reads a GameEntity array from the node meta named by "variable". It sends
 * OnStateChanged to each entity in the array that has a PortalPowerSmartEntity component.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Entities.Constructions;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class PortalPowerSmartSwitchAction: ScriptNode
    {
        public override void Do()
        {
            string variable = this.GetValueMeta("variable") as string;
            // An empty variable name, or a meta value that is not a GameEntity array, ends the
            // node without effect.
            if(string.IsNullOrEmpty(variable))
            {
                return;
            }
            
            var entities = this.GetMeta(variable) as GameEntity[];
            if(entities==null)
            {
                return;
            }
            
            foreach(var e in entities)
            {
                if(e.GetComponent<PortalPowerSmartEntity>()!=null)
                {
                     e.gameObject.SendMessage("OnStateChanged", UnityEngine.SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
