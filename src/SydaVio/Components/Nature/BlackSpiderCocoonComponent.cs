/*
 * Spawns enemies from a cocoon on a timer and keeps track of the ones it created. OnLoad reads the
 * spawn types, timeout and limit from config, restores the saved GUID list and drops entries whose
 * entities no longer exist. Each OnUpdate advances the timer while the environment state is
 * non-zero and the tracked count is within the limit. The cocoon shakes just before each spawn. An
 * ENEMY_DEATH handler removes dead spawns so that new ones can appear. OnSave puts the cocoon back
 * at its anchor before saving the list.
 */
using System.Collections.Generic;
using SydaVio.Components.FX;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    internal class BlackSpiderCocoonComponent : BaseComponent
    {
        /// <summary>
        /// Seconds counted toward the next spawn; it goes back to zero after each spawn and in
        /// OnReset.
        /// </summary>
        private float m_Timeout = 0f;
        /// <summary>
        /// GUIDs of enemies this cocoon created that are still alive; it is saved with the cocoon,
        /// pruned on load and on enemy death, and its count gates spawning.
        /// </summary>
        private List<string> m_Spawned = new List<string>();
        private string[] m_SpawnTypes = null;
        private Vector3 m_OriginalPosition;
        private float m_MaxTimeout = 0.0f;
        private int m_Limit = 0;
        private EnviromentStateComponent m_NatureComponent;

        public override void Awake()
        {
            base.Awake();
            // Enemy deaths are watched for the component's lifetime so dead spawns stop counting
            // toward the limit.
            GlobalEvents.AttachToEvent("ENEMY_DEATH", OnEnemyDeath);
            m_NatureComponent = GetComponent<EnviromentStateComponent>();
        }

        private void OnEnemyDeath(string event_name, object[] param)
        {
            // The first event argument is taken as the dead enemy; GUIDs this cocoon did not spawn
            // are ignored.
            var GUID = (param[0] as EnemyEntity).GUID;
            if (m_Spawned.Contains(GUID))
            {
                m_Spawned.Remove(GUID);
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            m_SpawnTypes = null;
            m_Timeout = 0;
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);

            m_Spawned = storage.GetObject("spawned") as List<string>;
            if (m_Spawned == null)
                m_Spawned = new List<string>();
            // Each comma separated entry is passed as-is to the entity factory as a type name.
            m_SpawnTypes = Entity.config.GetString("spawnTypes", "SpiderEntity,SpiderShooterEntity").Split(new char[] { ',' });
            m_MaxTimeout = Entity.config.GetInt("spawnTimeout", 5);
            m_Limit = Entity.config.GetInt("spawnLimit", 3);
            // The position at load time is the anchor for shaking, and it is written back before
            // saving.
            m_OriginalPosition = Entity.cachedTransform.position;

            //Validate
            var removeElements = new List<string>();
            // Saved GUIDs whose entities the world stream no longer has are collected first and
            // removed afterwards, so the list is not changed while it is being indexed.
            for (int i = 0; i < m_Spawned.Count; i++)
            {
                if (!GameController.instance.streamController.IsGuidExists(m_Spawned[i]))
                {
                    removeElements.Add(m_Spawned[i]);
                }
            }
            for (int i = 0; i < removeElements.Count; i++)
            {
                m_Spawned.Remove(removeElements[i]);
            }
        }

        public override void OnSave(SpaceStorage storage)
        {
            // Undoes any shake offset so the anchor, not a jittered position, is what gets saved.
            Entity.cachedTransform.position = m_OriginalPosition;
            base.OnSave(storage);
            storage.SetObject("spawned", m_Spawned);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Spawning and the timer only advance while the tracked count is no greater than
            // m_Limit.
            if (m_Spawned.Count <= m_Limit)
		    {
                // A state of 0 pauses the countdown without resetting it.
                if (m_NatureComponent.currentState != 0)
                {
                    m_Timeout += Time.deltaTime;

                    // During the last half second before a spawn the cocoon jitters up to 0.3
                    // units around its anchor each frame; with a 5 second timeout this runs from
                    // 4.5 to 5 seconds.
                    if (m_Timeout > (m_MaxTimeout - 0.5f))
                        Entity.cachedTransform.position = m_OriginalPosition + UnityEngine.Random.insideUnitSphere * 0.3f;

                    if (m_Timeout > m_MaxTimeout)
                    {
                        m_Timeout = 0;
                        Spawn();
                    }
                }
		    }
        }

        public void Spawn()
        {
            var flashComponent = GetComponent<HighlightMaterialsComponent>();
			if (flashComponent != null)
			{
				flashComponent.Flash(0.3f, 0.5f);
			}

            // A random spawn type is placed at a free spot that the world tree finds around the
            // cocoon, with distances scaled by the cocoon's radius.
            var entity = EntityFactory.CreateInWorld(
                m_SpawnTypes[Random.Range(0, m_SpawnTypes.Length)],
                GameController.instance.worldTree.GetFreePlace(Entity.cachedTransform.position, 2, 10 + Entity.radius, 10, Entity.radius * 2.0f)
                );

            // The GUID is registered at once, so the new enemy counts toward the limit on the next
            // update.
            m_Spawned.Add(entity.GUID);

            var enemyEntity = (entity as EnemyEntity);
            // The spawn is marked non-respawnable, flashes, cross-fades toward a SleepEnd state
            // and has its AI paused for 0.7 seconds.
            enemyEntity.isRespawnable = false;

            //Flash effect
            enemyEntity.GetComponent<HighlightMaterialsComponent>().Flash(0.3f, 0.5f);

            var animator = enemyEntity.GetComponent<Animator>();
            animator.CrossFadeIfExist("SleepEnd", 0.0f, 0);

            enemyEntity.SleepAI(0.7f);
        }
    }
}
