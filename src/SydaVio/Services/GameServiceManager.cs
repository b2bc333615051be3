/*
 * Holds the game's services and drives their lifecycle. Services enter by instance (AddService),
 * by type (RegisterService, RegisterServices) or through Deserialize. Each path files the service
 * in the ordered list, the by-type map and, if it asks, the update and late-update lists. Update,
 * LateUpdate, Serialize and OnServiceStart then walk these lists in registration order.
 * UnloadServices calls Destroy on each service and empties the lists.
 */
using SydaVio.Interfaces;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

namespace SydaVio.Services
{
    public class GameServiceManager
    {
        /// <summary>
        /// Keyed by the service's runtime type, so a second service of the same type makes
        /// Dictionary.Add throw. GetService finds a service only by its exact type, not by a base
        /// class or interface.
        /// </summary>
        private Dictionary<Type, IGameService> m_ServicesHash = new Dictionary<Type, IGameService>();
        private List<IGameService> m_Services = new List<IGameService>();
        private List<IGameService> m_UpdateServices = new List<IGameService>();
        private List<IGameService> m_LateUpdateServices = new List<IGameService>();

        public void OnServiceStart()
        {
            for (int i = 0; i < m_Services.Count; i++)
            {
                m_Services[i].OnServiceStart();
            }
        }

        /// <summary>
        /// Takes an instance that is already set up: unlike RegisterService it does not call Init.
        /// </summary>
        public void AddService(IGameService initedService)
        {
            m_Services.Add(initedService);
            m_ServicesHash.Add(initedService.GetType(), initedService);
            if (initedService.NeedUpdate())
            {
                m_UpdateServices.Add(initedService);
            }
            if (initedService.NeedLateUpdate())
            {
                m_LateUpdateServices.Add(initedService);
            }
        }

        /// <summary>
        /// A public or non-public static parameterless Construct method on T, if present, replaces
        /// the default constructor. Init runs after the service is added to the list and map but
        /// before the update queries are asked.
        /// </summary>
        public T RegisterService<T>() where T : class, IGameService
        {
            T newObj = default(T);
            MethodInfo construct = typeof(T).GetMethod("Construct", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (construct != null)
            {
                newObj = construct.Invoke(null, new object[] { }) as T;
            }
            else 
            {
                newObj = (T)Activator.CreateInstance(typeof(T));
            }
            m_Services.Add(newObj);
            m_ServicesHash.Add(newObj.GetType(), newObj);
            newObj.Init();
            if (newObj.NeedUpdate())
            {
                m_UpdateServices.Add(newObj);
            }
            if (newObj.NeedLateUpdate())
            {
                m_LateUpdateServices.Add(newObj);
            }
            return newObj;
        }

        public void RegisterServices(Type[] types)
        {
            for (int i = 0; i < types.Length; i ++)
            {
                // The generic method is built by reflection because the types are known only at
                // run time.
                var reg = GetType().GetMethod("RegisterService").MakeGenericMethod(new Type[]{types[i]});
                reg.Invoke(this, new object[] { });
            }
        }

        public T GetService<T>() where T : class, IGameService
        {
            // Returns null when no service of exactly type T was registered.
            if(!m_ServicesHash.ContainsKey(typeof(T)))
            {
                return default(T);
            }
            return (T)m_ServicesHash[typeof(T)];
        }

        public void Update()
        {
            for (int i = 0; i < m_UpdateServices.Count; i ++)
            {
                m_UpdateServices[i].Update();
            }
        }

        public void LateUpdate()
        {
            for (int i = 0; i < m_LateUpdateServices.Count; i ++)
            {
                m_LateUpdateServices[i].LateUpdate();
            }
        }

        public void Serialize(String directory, Hashtable dt, Hashtable dtWorld)
        {
            for (int i = 0; i < m_Services.Count; i ++)
            {
                m_Services[i].Serialize(directory, dt, dtWorld);
            }
        }

        /// <summary>
        /// For each type, a static Deserialize(directory, data, dtWorld) method, public or not,
        /// builds the service from saved data. Types without one are registered fresh through
        /// RegisterService. Services built from saved data are not passed to Init here.
        /// </summary>
        public void Deserialize(String directory, Hashtable data, Hashtable dtWorld, Type[] types)
        {
            for (int i = 0; i < types.Length; i ++)
            {
                Type curType = types[i];
                MethodInfo constructDeserializeMethod = curType.GetMethod("Deserialize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (constructDeserializeMethod != null)
                {
                    IGameService newService = constructDeserializeMethod.Invoke(null, new object[] { directory, data, dtWorld }) as IGameService;
                    if (newService.NeedUpdate())
                    {
                        m_UpdateServices.Add(newService);
                    }
                    if (newService.NeedLateUpdate())
                    {
                        m_LateUpdateServices.Add(newService);
                    }
                    m_Services.Add(newService);
                    m_ServicesHash.Add(newService.GetType(), newService);
                }
                else
                {
                    var reg = GetType().GetMethod("RegisterService").MakeGenericMethod(new Type[]{curType});
                    reg.Invoke(this, new object[] { });
                }
            }
        }

        internal void UnloadServices()
        {
            for (int i = 0; i < m_Services.Count; i ++)
            {
                m_Services[i].Destroy();
            }
            m_Services.Clear();
            m_UpdateServices.Clear();
            m_LateUpdateServices.Clear();
        }
    }
}
