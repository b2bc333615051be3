/*
 * Script node that finds the first storage carrying "tag" in the stream's tag database, or else
 * the first game object with that tag. It stores the GUID it finds under the name given in
 * "guidVariable".
 */
using System.Linq;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class FindGuidByTag : QuestPackNode
    {
        public override void Do()
        {
            var tag = this.GetValueMeta("tag") as string;
            var guidVariable = this.GetValueMeta("guidVariable") as string;
            
            SpaceStorage spaceStorage = GameController.instance.streamController.tagDatabase.GetStoragesByTag(tag).FirstOrDefault();
            if(spaceStorage!=null)
            {
                // The GUID goes into both this node's meta and the machine's global context, so
                // other nodes can read it.
                this.SetMeta(guidVariable, spaceStorage.GetGUID());
                this.parent_machine.globalContext[guidVariable] = spaceStorage.GetGUID();
            } else
            {
                UnityEngine.GameObject gameObject = GameController.instance.streamController.tagDatabase.GetObjectsByTag(tag).FirstOrDefault();
                // If neither is found, nothing is written and any earlier value of the variable
                // stays.
                if(gameObject!=null)
                {
                    this.SetMeta(guidVariable, gameObject.GetGameEntity().GUID);
                    this.parent_machine.globalContext[guidVariable] =gameObject.GetGameEntity().GUID;
                }
            }
        }
    }
}
