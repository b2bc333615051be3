/*
 * Keeps world objects that live outside the regular world grid and carries them across saves.
 * Storages added through RegisterObject are kept as they are; on start, those flagged isLua are
 * spawned as always-visible entities. Runtime entities added through RegisterRuntime are written
 * by Serialize into new storages. After Deserialize, OnServiceStart recreates them from those
 * storages. Deserialize takes both storage lists from the globalobjects entry of the world table.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Core;
using System.Collections;

namespace SydaVio.Main.Services
{
    public class GlobalObjectService : BaseService
    {
        private List<GameObject> m_GlobalObjects;
        internal List<SpaceStorage> m_Storages;
        internal List<GameEntity> m_RuntimePool;

        /// <summary>
        /// Filled only by Deserialize. OnServiceStart turns each storage into an entity in
        /// m_RuntimePool.
        /// </summary>
        internal List<SpaceStorage> m_RuntimePreparePool;

        public GlobalObjectService()
        {
            m_GlobalObjects = new List<GameObject>();
            m_Storages = new List<SpaceStorage>();
            m_RuntimePool = new List<GameEntity>();
            m_RuntimePreparePool = new List<SpaceStorage>();
        }

        public void RegisterObject(SpaceStorage storage)
        {
            m_Storages.Add(storage);
        }

        public void RegisterRuntime(GameEntity entity)
        {
            m_RuntimePool.Add(entity);
        }

        public void DeregisterRuntime(GameEntity entity)
        {
            m_RuntimePool.Remove(entity);
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            // Run Runtime

            for (var i = 0; i < m_RuntimePreparePool.Count; i++)
            {
                SpaceStorage storage = m_RuntimePreparePool[i];
                // The entity is created from the storage's type and position, then loads the rest
                // of its state from the same storage.
                GameEntity entity = EntityFactory.Create(storage.GetString("type", ""), storage.GetPosition(), true) as GameEntity;
                entity.Load(storage);
                m_RuntimePool.Add(entity);
            }

            for (var i = 0; i < m_Storages.Count; i++)
            {
                SpaceStorage storage = m_Storages[i];

                // Only isLua storages spawn here. The rest stay in m_Storages and are written out
                // again by Serialize.
                if (storage.GetBool("isLua", false))
                {
                    BaseEntity entity = EntityFactory.Create(storage.GetString("type", ""), storage.GetPosition(), true);
                    entity.Load(storage);
                    entity.SetAlwaysVisible(true);

                    m_GlobalObjects.Add(entity.gameObject);
                }
            }
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            base.Serialize(directory, data, dtWorld);

            List<SpaceStorage> runtimeStorages = new List<SpaceStorage>();

            foreach (GameEntity entity in m_RuntimePool)
            {
                SpaceStorage storage = new SpaceStorage();
                // The entity's name is saved as its type, which OnServiceStart later passes to
                // EntityFactory.Create.
                storage.SetString("type", entity.name);
                entity.Save(storage);
                runtimeStorages.Add(storage);
            }

            if (dtWorld != null)
            {
                // m_Storages is stored as the same list instance. The runtime entities go in as
                // the storages built above.
                dtWorld["globalobjects"] = new Hashtable()
                {
                    { "storages", m_Storages }, { "runtime", runtimeStorages}
                };
            }
        }

        public static GlobalObjectService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            GlobalObjectService service = new GlobalObjectService();

            if (dtWorld != null)
            {
                Hashtable element = dtWorld["globalobjects"] as Hashtable;
                service.m_Storages = element["storages"] as List<SpaceStorage>;
                service.m_RuntimePreparePool = element["runtime"] as List<SpaceStorage>;
            }

            return service;
        }
    }
}
