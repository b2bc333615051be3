/*
 * Builds the object pooler and registers one lazy pool for each section of the prefabs config
 * table. The work is spread over several Tick calls so loading progress can be shown. The first
 * Tick creates the Pooler, hooks OnPoolerFirstFetch to its onFirstFetch event and takes a snapshot
 * of the section names. Each later Tick registers one section. OnPoolerFirstFetch instantiates the
 * bundle object, hides it, and attaches storage, an optional scripted component and an optional
 * frustum child. InitPoolPreFetch does the same setup at once and hands the template straight to
 * CreatePool.
 */
using System;
using System.Linq;

using UnityEngine;

using SydaVio.ConfigTesting;
using SydaVio.WorldGenerator.Containers;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadCreatePools : BaseLoaderTask
    {
        /// <summary>
        /// STATE_INIT lasts only until the first Tick. After that, progress is tracked by
        /// m_CurrentIndex against m_SectionNames.
        /// </summary>
        enum eState
        {
            STATE_INIT, STATE_LOADING
        }

        public TaskLoadCreatePools()
        {
            m_State = eState.STATE_INIT;
        }

        eState m_State;
        IniDataAcessor m_Accessor;
        string[] m_SectionNames;
        int m_CurrentIndex;

        public override int Tick()
        {
            // The first call only sets things up and returns 0, because no section has been
            // handled yet.
            if(m_State == eState.STATE_INIT)
            {
                GameController.instance.pooler = new GameObject("Pooler").AddComponent<Pooler>();
                GameController.instance.pooler.onFirstFetch += OnPoolerFirstFetch;

                m_Accessor = ConfigDatabase.instance.GetTable("prefabs");
                m_State = eState.STATE_LOADING;
                m_SectionNames = m_Accessor.GetSectionNames().ToArray();
                m_CurrentIndex = 0;
                
                return 0;
            }
            else if(m_CurrentIndex < m_SectionNames.Length)
            {
                // Each call registers exactly one prefab section, using its bundle, pmaterial and
                // pool_capacity (0 when missing).
                IniSectionAccessor section = new IniSectionAccessor(m_Accessor, m_SectionNames[m_CurrentIndex]);
                int capacityBank = section.GetInt("pool_capacity", 0);
                
				// Dungeon worlds ignore the configured pool_capacity and use 1.
				if(GameController.instance.worldFacade.worldConfig.worldType == WorldConfig.eWorldType.WORLD_TYPE_DUNGEON)
				{
	                capacityBank = 1;
				}
				
                InitPoolLazy(section.GetString("bundle", ""), m_SectionNames[m_CurrentIndex], capacityBank, section.GetString("pmaterial", ""));
                m_CurrentIndex++;
                
                // Progress stays below 100 while sections remain. With 4 sections, the first pass
                // gives floor(0.25 * 99) = 24 and the last gives 99. The following call returns
                // 100.
                float s = Mathf.Clamp01( m_CurrentIndex / (float)m_SectionNames.Length );
                return Mathf.FloorToInt(s * 99f);
            }

            // Reached once all sections are registered, or on the second call if the table has no
            // sections.
            return 100;
        }

        /// <summary>
        /// Only records the pool with the pooler. Instances come from the onFirstFetch handler
        /// hooked in Tick, whose parameters match these four.
        /// </summary>
        public void InitPoolLazy(string bundle, string name, int capacity, string pmaterial)
        {
            GameController.instance.pooler.CreateLazyPool(bundle, name, capacity, pmaterial);
        }

        /// <summary>
        /// Eager form of OnPoolerFirstFetch. It builds and configures the template now and passes
        /// it to CreatePool with the given capacity. If the bundle fails to load, it only logs a
        /// warning and creates no pool.
        /// </summary>
        public void InitPoolPreFetch(string bundle, string name, int capacity, string pmaterial)
        {
            GameObject obj = BundleUtils.CreateFromBundle(bundle);
            if (obj != null)
            {
                obj.AddComponent<SpaceChunkStorage>();
                // The template is kept inactive so it sits in the scene without running.
                obj.SetActive(false);

                // A non-empty require value names a component that CodeLoader attaches to the
                // object.
                string s = ConfigDatabase.instance.GetSection("prefabs", name).GetString("require", "");
                if (!String.IsNullOrEmpty(s))
                    CodeLoader.instance.LoadComponent(obj, s);

                obj.name = name;

                // The -1 default means a section with no visibility_radius gets no frustum child.
                // A radius of 0 or more adds one, set up with that radius and the owning object.
                float fl = ConfigDatabase.instance.GetSection("prefabs", name).GetFloat("visibility_radius", -1f);
                if(fl >= 0f)
                {
                    GameObject frost = new GameObject("frustum");
                    frost.transform.parent = obj.transform;
                    frost.transform.localPosition = Vector3.zero;

                    frost.AddComponent<FrustumEntity>().Setup(fl, obj);
                }
                
                GameController.instance.pooler.CreatePool(obj, capacity);
            }
            else
            {
                Debug.LogWarning("Init objects fail!!!!:" + bundle + " " + name);
            }
        }

        /// <summary>
        /// Handler for the pooler's first fetch of a lazy pool. It applies the same setup as
        /// InitPoolPreFetch but returns the object instead of creating a pool. When the bundle
        /// cannot be instantiated, it logs a warning and returns null.
        /// </summary>
        public GameObject OnPoolerFirstFetch(string bundle, string name, int capacity, string pmaterial)
        {
            GameObject obj = BundleUtils.CreateFromBundle(bundle);

            if (obj != null)
            {
                obj.AddComponent<SpaceChunkStorage>();
                obj.SetActive(false);

                string s = ConfigDatabase.instance.GetSection("prefabs", name).GetString("require", "");
                if (!String.IsNullOrEmpty(s))
                    CodeLoader.instance.LoadComponent(obj, s);

                obj.name = name;
                
                float fl = ConfigDatabase.instance.GetSection("prefabs", name).GetFloat("visibility_radius", -1f);
                if(fl >= 0f)
                {
                    GameObject frost = new GameObject("frustum");
                    frost.transform.parent = obj.transform;
                    frost.transform.localPosition = Vector3.zero;

                    frost.AddComponent<FrustumEntity>().Setup(fl, obj);
                }
            }
            else
            {
                Debug.LogWarning("Init objects fail!!!!:" + bundle + " " + name);
            }

            return obj;
        }
    }
}
