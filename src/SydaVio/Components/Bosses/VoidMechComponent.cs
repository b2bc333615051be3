/*
 * When the owner dies, spawns a non-respawnable replacement entity at the given position, with a
 * level relative to the player's. It then applies the death effects, clears the quest tracking
 * cache and posts an audio event named after the entity.
 */
using System.Collections;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using UnityEngine;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.Core;

namespace SydaVio.Components.Bosses
{
	public class VoidMechComponent : BaseComponent
	{
		public void OnDeathEvent(Vector3 position)
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("isRespawnable", false);
			// Level is the player's current level plus config "daveLevel" (default 1): a level 10
			// player with no override gives 11.
			hashtable.Add("internal_level", GameController.instance.playerEntity.levelManager.GetLevel() + Entity.config.GetInt("daveLevel", 1));
			Hashtable hashtable2 = hashtable;
			// Objects whose name contains "Iron" also get keys that turn the spawn into a
			// non-attackable interactive character. It runs a control script, uses a stand-still
			// behaviour and has a fixed guid.
			if (gameObject.name.Contains("Iron"))
			{
				hashtable2.Add("controlScript", "data/config/gds/scripts/control/storyline_giver.gds");
				hashtable2.Add("interactLabel", "_Q119_VOID_NAME");
				hashtable2.Add("pack_autorun", "true");
				hashtable2.Add("isAttackable", "false");
				hashtable2.Add("behaviourPath", "data/config/behaviours/npc_stay.xml");
				hashtable2.Add("guid", "Q119_the_dave_3");
			}
			EnemyEntity enemyEntity = EntityFactory.CreateInWorld("DaveEntity", position, hashtable2, true, Entity.config.GetString("daveGuid", "")) as EnemyEntity;
			// In both branches, the spawn is made non-attackable and its AI is put to sleep with
			// SleepAI(1f).
			enemyEntity.isAtackable = false;
			enemyEntity.SleepAI(1f);
			// The death effects are attached and then detached, one call right after the other.
			GameController.Service<FXService>().AttachEffects(gameObject, Entity.config.GetString("fxBank", ""), Entity.config.GetStringArray("deathFxEffects"));
			GameController.Service<FXService>().DeattachEffects(gameObject, Entity.config.GetString("fxBank", ""), Entity.config.GetStringArray("deathFxEffects"));
			GameController.Service<QuestTracking>().ResetCache();
			transform.AudioPostEvent(Entity.name + "_OnDeathEvent");
		}
	}
}
