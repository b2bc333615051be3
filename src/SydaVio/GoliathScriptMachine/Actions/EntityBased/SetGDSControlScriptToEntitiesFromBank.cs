/*
 * Script node that switches the GDSControlScript of every entity in the array under the meta
 * variable named by "variable" to the "controlScript" value.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Entities.Enemies;
using SydaVio.Components.GDS;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class SetGDSControlScriptToEntitiesFromBank : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			string key = this.GetValueMeta("variable") as string;
			string controlScript = this.GetValueMeta("controlScript") as string;
			
			if(string.IsNullOrEmpty(key))
			{
				return;
			}

			GameEntity[] entities = this.GetMeta(key) as GameEntity[];
			
			if(entities == null)
			{
				return;
			}

			for(int i=0; i<entities.Length; ++i)
			{
				GDSControlScript cs = entities[i].GetComponent<GDSControlScript>();
				
				// Entities without the component are skipped. A missing controlScript value is
				// passed on as null.
				if(cs != null)
				{
					cs.SwitchScript(controlScript);
				}
			}
        }
    }
}
