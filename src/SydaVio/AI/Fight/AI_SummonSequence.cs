/*
 * Summons helpers. The sequence runs when the entity has a target, the reload is ready and
 * CheckCount allows more. An animation callback then spawns random types from spawnType around the
 * entity and points them at the priority enemy. m_Spawned tracks spawned GUIDs, and the
 * ENEMY_DEATH handler attached in the constructor removes them, which frees room under the limit
 * when limited is true. CheckCount shows the summon visual, and the callback hides it.
 */
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.FX;
using SydaVio.Components.Enemy;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Main.AI.Custom.GnarkBoss;
using SydaVio.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


namespace SydaVio.AI.Fight
{
	public class AI_SummonSequence : BTSequence
	{
		private string[] m_SpawnTypes;
		private int m_Limit;
		/// <summary>
		/// GUIDs of summoned entities still counted as alive.
		/// </summary>
		private List<string> m_Spawned = new List<string>();
		private SummonVisualizeComponent summonVisualizeComponent;

		public AI_SummonSequence(GameEntity entity) : base(entity)
		{
			GlobalEvents.AttachToEvent("ENEMY_DEATH", OnEnemyDeath);

			summonVisualizeComponent = entity.GetComponent<SummonVisualizeComponent>();
		}

		public override void SetXML(XmlNode node)
		{
			base.SetXML(node);
			m_SpawnTypes = GetConfigStringArray("spawnType");
			m_Limit = GetConfigInt("spawnLimit", 3);

			childNodes = new BTNode[]
			{
				new BTConditionalNode(entity, (gameEntity, btNode) => entity.IsHaveTarget() && CheckReload() && CheckCount()),
				new AI_ShowAnimation(entity, GetConfigString("animation_name"), OnEndAnimationCallback, GetConfigString("event")),
				new AI_DynamicReload(entity, () => GetConfigFloat("reload_time"))
			};
			SetParentToChilds();
		}

		void OnEndAnimationCallback()
		{
			GameEntity target = entity.GetPriorityEnemy();
			if (target == null)
			{
				return;
			}

			// With limited set, the loop tops up to the limit: a limit of 3 with 1 alive spawns 2.
			// Otherwise m_Limit new entities are spawned on every cast.
			int spawnedCount = GetConfigBool("limited") ? m_Spawned.Count : 0;
			
			entity.transform.AudioPostEvent(entity.name + "_Summon_Action");
			for (int i = spawnedCount; i < m_Limit; i++)
			{
				Spawn(target);
			}

			if(summonVisualizeComponent != null)
			{
				summonVisualizeComponent.Hide();
			}
		}

		private void OnEnemyDeath(string event_name, object[] param)
		{
			// Deaths of entities not summoned here are ignored, since their GUIDs are not in the
			// list.
			string guid = (param[0] as Entities.Enemies.EnemyEntity).GUID;
			if (m_Spawned.Contains(guid)) m_Spawned.Remove(guid);
		}

		public override bool RequestInterrupt()
		{
			return entity.IsHaveTarget() && CheckReload() && CheckCount();
		}

		public bool CheckCount()
		{
			// CheckCount is also called from RequestInterrupt, so Show can fire during interrupt
			// checks as well.
			bool check = !GetConfigBool("limited") || m_Spawned.Count < m_Limit;

			if(check)
			{
				if(summonVisualizeComponent != null)
				{
					summonVisualizeComponent.Show();
				}
			}

			return check;
		}

		public void Spawn(GameEntity target)
		{
			// Random offset within a sphere of radius spawnMaxDistance, flattened onto the
			// horizontal plane.
			Vector3 insideUnitSphere = UnityEngine.Random.insideUnitSphere * GetConfigFloat("spawnMaxDistance");
			insideUnitSphere.y = 0;

			Vector3 startPos = entity.cachedTransform.position + insideUnitSphere;
			
			HighlightMaterialsComponent HMC = entity.GetComponent<HighlightMaterialsComponent>();
			if (HMC != null)
			{
				HMC.Flash(0.3f, 0.5f);
			}
			
			Hashtable hash = new Hashtable();
			hash.Add("isRespawnable", false);
			// Summon level is the player's level plus the configured level, default 1: player
			// level 5 gives 6.
			hash.Add("internal_level", GameController.instance.playerEntity.levelManager.GetLevel() + GetConfigInt("level", 1));
			hash.Add("lootset", "empty");
			// The type is picked uniformly from m_SpawnTypes, since the integer upper bound of
			// Random.Range is exclusive. The position comes from GetFreePlace around the offset
			// point.
			BaseEntity spawned = EntityFactory.CreateInWorld(m_SpawnTypes[UnityEngine.Random.Range(0, m_SpawnTypes.Length)], GameController.instance.worldTree.GetFreePlace(startPos, 2, 10 + entity.radius, 10, entity.radius * 2), hash);
			m_Spawned.Add(spawned.GUID);

			spawned.GetComponent<HighlightMaterialsComponent>().Flash(0.3f, 0.5f);
			spawned.GetComponent<Animator>().CrossFadeIfExist("SleepEnd", 0f);

			(spawned as Entities.Enemies.EnemyEntity).SleepAI(0.7f);
			(spawned as Entities.Enemies.EnemyEntity).AddTarget(target);

			string fxName = GetConfigString("fxName");
			// The visualize coroutine and the effect both play only when fxName is set.
			if(!string.IsNullOrEmpty(fxName))
			{
				GameController.instance.StartCoroutine(SummonVisualizeComponent.VisualizeAndHideEffect("CastleBoss_shield",spawned.gameObject));
				FXManager.current.PlayFX(fxName, spawned.cachedTransform.position, Quaternion.identity);
			}
		}
	}
}
