/*
 * Spawns enemies around the entity on a timer and counts them by GUID. Each update, while the
 * count allows it, a timer runs; in the last half second before it expires the entity shakes near
 * its original spot, and when it expires, Spawn creates a random enemy type near it. ENEMY_DEATH
 * events remove dead enemies from the list. The list is saved, and on load GUIDs that no longer
 * exist in the world stream are dropped. OnSave puts the entity back at its original position
 * before saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using SydaVio;

using SydaVio.Main;
using SydaVio.Main.Services;

using SydaVio.Core;
using SydaVio.Components.FX;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;

namespace SydaVio.Components.Nature{

	public class  SpawnMobComponent:BaseComponent
	{

		/// <summary>
		/// GUIDs of this spawner's enemies that are still alive; their count is checked against
		/// m_Limit.
		/// </summary>
		private List<string> m_Spawned = new List<string>();
		private float m_Timeout;
		private string[] m_SpawnTypes;
		private Vector3 m_OriginalPosition;
		
		public override void Awake()
		{
			base.Awake();
			{
				GlobalEvents.AttachToEvent("ENEMY_DEATH", OnEnemyDeath);
			}
		}
		
		private void OnEnemyDeath(string event_name, object[] param)
		{
			// Expects the first event parameter to be the EnemyEntity that died.
			string id = (param[0] as EnemyEntity).GUID;
			if(m_Spawned.Contains(id))
			{
				m_Spawned.Remove(id);
			}
		}
		
		public override void OnReset()
		{
			base.OnReset();
			{
				m_SpawnTypes = null;
				m_Timeout = 0;
			}
		}
		
		private float m_MaxTimeout;
		private int m_Limit;
		private EnviromentStateComponent m_NatureComponent;
		
		public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.OnLoad(storage);
			m_NatureComponent = GetComponent<EnviromentStateComponent>();
			// A missing or differently typed stored value reads as null and is replaced by an
			// empty list.
			m_Spawned = (storage.GetObject("spawned") as List<string>);
			if(m_Spawned == null)
				m_Spawned = new List<string>
				{
				};
			// Comma-separated entity type names; with no config value there are two spider types.
			m_SpawnTypes = Entity.config.GetString("spawnTypes", "SpiderEntity,SpiderShooterEntity").Split(',');
			m_MaxTimeout = Entity.config.GetInt("spawnTimeout", 5);
			m_Limit = Entity.config.GetInt("spawnLimit", 3);
			// Saved so the shake in OnUpdate can be undone in OnSave.
			m_OriginalPosition = Entity.cachedTransform.position;
			List<string> notExists = new List<string>
			{
			};
			// Dead GUIDs are collected first and removed after, so removing does not disturb the
			// index loop.
			for(int i = 0; i < m_Spawned.Count; i++)
			{
				if(!GameController.instance.streamController.IsGuidExists(m_Spawned[i]))
				{
					notExists.Add(m_Spawned[i]);
				}
			}
			for(int i = 0; i < notExists.Count; i++)
			{
				m_Spawned.Remove(notExists[i]);
			}
		}
		
		public override void OnSave(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			Entity.cachedTransform.position = m_OriginalPosition;
			base.OnSave(storage);
			storage.SetObject("spawned", m_Spawned);
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			// Runs while the count is at most m_Limit, so with the default 3 one more spawn can
			// occur at 3, reaching 4.
			if(m_Spawned.Count <= m_Limit && m_NatureComponent.currentState != EnviromentStateComponent.EnviromentState.EnviromentState_None && GameController.isPaused == false)
			{
				m_Timeout += Time.deltaTime;
				// With the default timeout of 5, the shake runs from 4.5 s to 5 s, moving up to
				// 0.3 from the original spot each frame.
				if(m_Timeout > m_MaxTimeout - 0.5f)
				{
					Entity.cachedTransform.position = m_OriginalPosition + UnityEngine.Random.insideUnitSphere * 0.3f;
				}
				if(m_Timeout > m_MaxTimeout)
				{
					m_Timeout = 0;
					Spawn();
				}
			}
		}
		
		public void Spawn()
		{
			HighlightMaterialsComponent highLight = GetComponent<HighlightMaterialsComponent>();
			if(highLight != null)
			{
				highLight.Flash(0.3f, 0.5f);
			}
			Hashtable table = new Hashtable
			{
			};
			table.Add("internal_level", GameController.instance.playerEntity.levelManager.GetLevel());
			// The spawned enemy gets the player's current level as "internal_level", and its type
			// is picked at random from m_SpawnTypes.
			BaseEntity entity = EntityFactory.CreateInWorld(m_SpawnTypes[UnityEngine.Random.Range(0, m_SpawnTypes.Length)], GameController.instance.worldTree.GetFreePlace(Entity.cachedTransform.position, 2, 10 + Entity.radius, 10, Entity.radius * 2), table, false, null);
			// The enemy is marked not to respawn, flashes, plays "SleepEnd" and has its AI paused
			// for 0.7 s.
			m_Spawned.Add(entity.GUID);
			(entity as EnemyEntity).isRespawnable = false;
			(entity as EnemyEntity).GetComponent<HighlightMaterialsComponent>().Flash(0.3f, 0.5f);
			(entity as EnemyEntity).GetComponent<Animator>().CrossFadeIfExist("SleepEnd", 0f, 0);
			(entity as EnemyEntity).SleepAI(0.7f);
		}
	}
 
}
