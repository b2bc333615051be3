/*
 * Quest node that shows the "message" value, passed through T._, for five seconds over one object.
 * The object is picked at random from a ";"-separated list of GUIDs.
 */
using System;
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Services;
using SydaVio.QuestSystem;
using SydaVio.Helpers;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class SayPhraseByGuid : QuestPackNode
    {
        public override void Do()
        {
            string guid = GetValueMeta("guid") as string;
			
			// Empty pieces are dropped, so "a;;b;" yields ["a", "b"].
			string[] guids = guid.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
			
			// The integer Range excludes its upper bound, so each GUID has an equal chance. A pick
			// with no matching object shows nothing.
			string pickedGuid = guids[UnityEngine.Random.Range(0, guids.Length)];
			
			GameObject go = GameController.instance.streamController.GetObjectByGUID(pickedGuid);
			
			if(go != null)
			{
				GameEntity entity = go.GetGameEntity();
				GameController.Service<TextOverCharacterService>().Show(entity, T._(GetValueMeta("message") as string), 5.0f);
			}
        }
    }
}
