/*
 * Same no-op defaults as BaseService, but as a MonoBehaviour so a service can live on a scene
 * object; NeedUpdate and NeedLateUpdate return false unless overridden.
 */
using System;
using System.Collections;
using SydaVio.Interfaces;
using UnityEngine;

namespace SydaVio.Services
{
    public class MonoBehaviourService : MonoBehaviour, IGameService
    {
        public virtual bool NeedUpdate() { return false; }
        public virtual bool NeedLateUpdate() { return false; }
        public virtual void Init() {}
        public virtual void OnServiceStart() {}
        public virtual void Update() {}
        public virtual void LateUpdate(){}
        public virtual void Serialize(String directory, Hashtable data, Hashtable dtWorld) {}
        public virtual void Destroy() {}
    }
}
