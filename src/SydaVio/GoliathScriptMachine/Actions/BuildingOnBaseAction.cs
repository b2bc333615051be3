/*
 * Script node that passes its "entity" value unchanged to the player base manager's Build method.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.Services.Base;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class BuildingOnBaseAction: QuestPackNode
    {
        public override void Do()
        {
            string e = this.GetValueMeta("entity") as string;
          
            var playerBaseManager = GameController.Service<PlayerBaseManager>();
            playerBaseManager.Build(e);
        }
    }
}
