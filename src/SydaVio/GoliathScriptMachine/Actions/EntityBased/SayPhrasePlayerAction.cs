/*
 * Script node that shows the "message" value, passed through T._, for five seconds. It appears
 * over either the player's current character or the script's entity.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Services;
using SydaVio.QuestSystem;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class SayPhrasePlayerAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			bool isPlayer = false;
			// A missing or unparsable "isPlayer" leaves the flag false, so "yes" does not count.
			// "True" does count, since bool parsing ignores case.
			bool.TryParse(GetValueMeta("isPlayer") as string, out isPlayer);
			string message = GetValueMeta("message") as string;
			
			GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			GameEntity playerEntity = GameController.instance.playerEntity.GetCurrentCharacter();
			
			// The player branch wins when isPlayer is true, even if a script entity is present.
			if(isPlayer)
			{
				GameController.Service<TextOverCharacterService>().Show(playerEntity, T._(message), 5.0f);
			}
			else if(entity != null)
			{
				GameController.Service<TextOverCharacterService>().Show(entity, T._(message), 5.0f);
			}
        }
    }
}
