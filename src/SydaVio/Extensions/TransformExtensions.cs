/*
 * Transform helpers for hierarchy search, component toggling, audio forwarding and marking objects
 * as path obstacles. The searches are recursive depth-first walks that differ in whether they
 * check the start transform, skip inactive objects or stop at the first match. The four LockPath
 * methods share one CustomDynamicObstacle per object. It is created lazily with fixed update
 * settings. Later calls only re-initialise its shape and switch it on or off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Apex.WorldGeometry;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Entities;
using SydaVio.Entities.Player;
using SydaVio.Components.Weapons;
using SydaVio.Components.Character;
using SydaVio.Entities.Drop;
using SydaVio.Components.FX;
using Assets.Scripts.goliath.core.utils;
using UnityEngine.UI;
using SydaVio.Entities.Enemies;
using SydaVio.Main.Services;
using System.Reflection;

namespace SydaVio.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// T must expose a public enabled property, which is set through reflection. With
        /// includeChildren, inactive descendants are included as well.
        /// </summary>
        public static void ToggleComponent<T>(this Transform transform, bool flag, bool includeChildren = true)
           where T : Component
        {
            PropertyInfo pInfo = typeof(T).GetProperty("enabled");

            Component[] components = includeChildren ? transform.GetComponentsInChildren<T>(true) : transform.GetComponents<T>();
            // Components on objects named frustum are left as they are.
            components.ToList().Where(x => x.name != "frustum").ToList().ForEach(x => pInfo.SetValue(x, flag, null));
        }

        public static Transform AdvancedFind(this Transform transform, string path)
        {
            // Transform.Find resolves slash-separated paths below this transform. A
            // TransformAccessContainer on this object is asked only when that fails.
            Transform result = transform.Find(path);
            if (result == null)
            {
                TransformAccessContainer container = transform.GetComponent<TransformAccessContainer>();
                if (container != null)
                {
                    result = container.Find(path);
                }
            }
            return result;
        }

        public static GameObject FindInteractPoint(this Transform transform, Transform target)
        {
            // bullshit: trying to find interact point in distant InteractContainer
            Transform interactContainer = target.FindChild("InteractContainer");
            if (interactContainer != null)
            {
                // The interactor group is the descendant of target's InteractContainer that has
                // this transform's name. Its children are the candidate interact points.
                Transform interactor = interactContainer.transform.FindTransformByName(transform.name);
                if (interactor != null)
                {
                    GameObject result = null;
                    float minDistance = float.MaxValue;

                    // Linear scan for the child nearest this transform. It returns null when the
                    // group has no children.
                    for (int i = 0; i < interactor.childCount; i++)
                    {
                        float dist = (transform.position - interactor.GetChild(i).position).magnitude;
                        if (dist < minDistance)
                        {
                            minDistance = dist;
                            result = interactor.GetChild(i).gameObject;
                        }
                    }

                    return result;
                }
            }

            return null;
        }

        public static void AudioSetSwitch(this Transform transform, string switchName, string switchValue)
        {
            AudioHelper.SetSwitch(transform, switchName, switchValue);
        }

        public static void AudioPostEvent(this Transform transform, string Event)
        {
            AudioHelper.PostEvent(transform, Event);
        }

        public static void AudioStopEvent(this Transform transform)
        {
        }

        /// <summary>
        /// Settings are applied only when the component is created, so a customSensitivity passed
        /// later to an existing obstacle is ignored.
        /// </summary>
        private static CustomDynamicObstacle GetDynamicObstacleOrCreate(Transform transform, float customSensitivity = 1.0f)
        {
            CustomDynamicObstacle colMgr = transform.GetComponent<CustomDynamicObstacle>();
            if (colMgr == null)
            {
                colMgr = transform.gameObject.AddComponent<CustomDynamicObstacle>();

                colMgr.updateMode = DynamicObstacleBase.UpdateMode.LateUpdate;
                colMgr.useGridObstacleSensitivity = false;
                colMgr.customSensitivity = customSensitivity;
            }

            return colMgr;
        }

        public static void LockPathByRadius(this Transform transform, bool needLock, float radius = 0f, float customSensitivity = 1.0f)
        {
            CustomDynamicObstacle colMgr = GetDynamicObstacleOrCreate(transform, customSensitivity);

            // Unlocking only disables the component. The shape from the last Init stays and is
            // reused when a later lock re-initialises it.
            if (needLock)
            {
                colMgr.Init(radius);
                colMgr.ActivateUpdates(0.0f, false);
                colMgr.enabled = true;
            }
            else
            {
                colMgr.enabled = false;
            }
        }

        public static void LockPathIntervalByRadius(this Transform transform, bool needLock, float radius, float timeout = 1.0f, float customSensitivity = 1.0f)
        {
            CustomDynamicObstacle colMgr = GetDynamicObstacleOrCreate(transform, customSensitivity);

            if (needLock)
            {
                colMgr.Init(radius);
                // The interval variants pass the timeout with true to ActivateUpdates. The plain
                // variants pass 0 and false.
                colMgr.ActivateUpdates(timeout, true);
                colMgr.enabled = true;
            }
            else
            {
                colMgr.enabled = false; ;
            }
        }

        public static void LockPathBySize(this Transform transform, bool needLock, float xSize, float ySize, float customSensitivity = 1.0f)
        {
            CustomDynamicObstacle colMgr = GetDynamicObstacleOrCreate(transform, customSensitivity);

            if (needLock)
            {
                colMgr.Init(xSize, ySize);
                colMgr.ActivateUpdates(0, false);
                colMgr.enabled = true;
            }
            else
            {
                colMgr.enabled = false; ;
            }
        }

        public static void LockPathIntervalBySize(this Transform transform, bool needLock, float xSize, float ySize, float timeout = 1.0f, float customSensitivity = 1.0f)
        {
            CustomDynamicObstacle colMgr = GetDynamicObstacleOrCreate(transform, customSensitivity);

            // A non-positive width or height is treated as an unlock request and disables the
            // obstacle.
            if (needLock && xSize > 0.0f && ySize > 0.0f)
            {
                colMgr.Init(xSize, ySize);
                colMgr.ActivateUpdates(timeout, true);
                colMgr.enabled = true;
            }
            else
            {
                colMgr.enabled = false; ;
            }
        }

        /// <summary>
        /// Preorder depth-first search. For each child, its own name is tested before its subtree,
        /// and the first match in that order wins. If a and b are both children of the root and one
        /// of a's descendants has the target name, it is returned ahead of b.
        /// </summary>
        public static Transform FindTransformByName(this Transform transform, string name)
        {
            //do not search deep if target named
            if (transform.name == name)
            {
                return transform;
            }

            foreach (Transform t in transform)
            {
                if (t.name == name)
                {
                    return t;
                }
                else if (t.childCount > 0)
                {
                    //recall search
                    Transform result = FindTransformByName(t, name);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same order as FindTransformByName, but matches that are not active in the hierarchy are
        /// skipped and the search moves on. A name match on the start transform is returned even
        /// when inactive.
        /// </summary>
        public static Transform FindTransformByNameForFx(this Transform transform, string name)
        {
            //do not search deep if target named
            if (transform.name == name)
            {
                return transform;
            }

            foreach (Transform t in transform)
            {
                if (t.name == name && t.gameObject.activeInHierarchy)
                {
                    return t;
                }
                else if (t.childCount > 0)
                {
                    //recall search
                    Transform result = FindTransformByNameForFx(t, name);
                    if (result != null && result.gameObject.activeInHierarchy)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only descendants are searched, never the start transform. The first component in
        /// preorder is returned, otherwise default(T).
        /// </summary>
        public static T FindComponentByType<T>(this Transform transform)
        {
            T comp;
            foreach (Transform t in transform)
            {
                comp = t.GetComponent<T>();

                if (comp != null)
                {
                    return comp;
                }
                else if (t.childCount > 0)
                {
                    //recall search
                    T result = FindComponentByType<T>(t);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return default(T);
        }

        public static ParticleSystem[] FindParticleSystemByType(this Transform transform)
        {
            List<ParticleSystem> begin_result = new List<ParticleSystem>();
            ParticleSystem comp = transform.GetComponent<ParticleSystem>();

            if (comp != null)
            {
                begin_result.Add(comp);
            }

            // Leaves are checked inline. Inner children are handled by recursion, which adds their
            // own component before their subtree, so each object in the hierarchy is counted once.
            foreach (Transform t in transform)
            {
                if (t.childCount > 0)
                {
                    ParticleSystem[] result = FindParticleSystemByType(t);
                    if (result != null)
                    {
                        begin_result.AddRange(result);
                    }
                }
                else
                {
                    ParticleSystem leaf = t.GetComponent<ParticleSystem>();
                    if (leaf != null)
                    {
                        begin_result.Add(leaf);
                    }
                }
            }

            return begin_result.ToArray();
        }

        /// <summary>
        /// Same self-inclusive full collection as FindParticleSystemByType, for MeshRenderer.
        /// </summary>
        public static MeshRenderer[] FindMeshRendererByType(this Transform transform)
        {
            List<MeshRenderer> result = new List<MeshRenderer>();
            MeshRenderer comp = transform.GetComponent<MeshRenderer>();

            if (comp != null)
            {
                result.Add(comp);
            }

            foreach (Transform t in transform)
            {
                if (t.childCount > 0)
                {
                    MeshRenderer[] res = FindMeshRendererByType(t);
                    if (res != null)
                    {
                        result.AddRange(res);
                    }
                }
                else
                {
                    MeshRenderer leaf = t.GetComponent<MeshRenderer>();
                    if (leaf != null)
                    {
                        result.Add(leaf);
                    }
                }
            }

            return result.ToArray();
        }
    }
}
