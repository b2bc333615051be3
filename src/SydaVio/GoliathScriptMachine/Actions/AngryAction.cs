/*
 * When the dialogue service's current speaker is an EnemyEntity, the player's current character is
 * added to that enemy's targets. Any other speaker, or none, leaves everything unchanged.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Entities.Enemies;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class AngryAction : ScriptNode
    {
        public override void Do()
        {
            if (Core.GameController.Service<DialoguesService>().currentSpeaker is EnemyEntity)
            {
                (Core.GameController.Service<DialoguesService>().currentSpeaker as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
            }
        }
    }
}
