/*
 * Builds one object pool per section of the "FXPool" config table when the component wakes, then
 * plays effects by fetching pooled objects by name. Each pooled prototype is created from the
 * section's "bundle" and named after the section so later fetches can find it. It also gets an
 * FXPoolable plus an optional extra component whose class is loaded by name from "require". The
 * PlayFX and AttachFX overloads position or parent the fetched object and start it with a timeout;
 * if any step throws, they log an error and give up.
 */
using System;
using SydaVio.Components.FX;
using SydaVio.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SydaVio.Services
{
    public class FXManager : MonoBehaviour
    {
        public static FXManager current;

        public void Awake()
        {
            // The static instance is set before pools are built. The most recently woken FXManager
            // replaces any earlier one.
            current = this;

            IniDataAcessor ini = ConfigDatabase.instance.GetTable("FXPool");
            foreach (var fxName in ini.GetSectionNames())
            {
                CreatePool(fxName);
            }
        }

        private void CreatePool(string fxName)
        {
            IniSectionAccessor accessor = ConfigDatabase.instance.GetSection("FXPool", fxName);

            GameObject o = BundleUtils.CreateFromBundle(accessor.GetString("bundle", ""));
            // A section whose bundle cannot be created is logged and skipped, and the remaining
            // sections still get their pools.
            if(o==null)
            {
                Debug.LogError("FX from pool is null: "+fxName+" - "+accessor.GetString("bundle", ""));
                return;
            }
            o.name = fxName;
            o.AddComponent<FXPoolable>();
            var require = accessor.GetString("require", "");
            if (!string.IsNullOrEmpty(require))
            {
                o.AddComponent(CodeLoader.instance.LoadClass(require));
            }
            // Capacity defaults to 1 when the section has no "capacity" key.
            GameController.instance.pooler.CreatePool(o, accessor.GetInt("capacity", 1)).ActivateObjects();
        }

        /// <summary>
        /// The default rotation is the all-zero Quaternion struct value, not Quaternion.identity.
        /// </summary>
        public void PlayFX(string fxName, Vector3 position, Quaternion rotation = new Quaternion(), float timeout = -1)
        {
            try
            {
                GameObject o = GameController.instance.pooler.Fetch(fxName);
                o.transform.position = position;
                o.transform.rotation = rotation;
                o.GetComponent<FXPoolable>().Run(timeout);
            }
            catch (Exception e)
            {
                Debug.LogError("Can not run fx: "+fxName);
            }
        }

        /// <summary>
        /// This overload leaves the fetched object's rotation as it was. It returns the object, or
        /// null on failure.
        /// </summary>
        public GameObject PlayFX(string fxName, Vector3 position, float timeout = -1)
        {
            try
            {
                GameObject o = GameController.instance.pooler.Fetch(fxName);
                o.transform.position = position;
                o.GetComponent<FXPoolable>().Run(timeout);
                return o;
            }
            catch (Exception e)
            {
                Debug.LogError("Can not run fx: " + fxName);
                return null;
            }
           
        }

        public GameObject AttachFX(string fxName, Transform transform, Vector3 position, float timeout = -1, Quaternion rotate=new Quaternion())
        {
            try
            {
                GameObject o = GameController.instance.pooler.Fetch(fxName);
                // The effect is parented to the given transform so it follows it. Position is
                // local to that parent, while rotation is set in world space.
                o.transform.parent = transform;
                o.transform.localPosition = position;
                o.transform.rotation = rotate;
                o.GetComponent<FXPoolable>().Run(timeout);
                return o;
            }
            catch (Exception e)
            {
                Debug.LogError("Can not run fx: " + fxName);
                return null;
            }

        }
    }
}
