/*
 * Attaches configured visual effects to game objects, detaches them, and tracks them per target.
 * AttachEffects reads each named effect's section from an XML config and fetches the effect object
 * from the pooler. It places the effect relative to a child transform of the target, starts it,
 * and records it in fxData. Both DeattachEffects overloads drop records and hand each effect to
 * the StopParticle coroutine, which winds it down and returns it to the pooler. StartShaderEffect
 * and StopShaderEffect keep the same per-target bookkeeping in shaderData for tasks run by a
 * target's ShaderManagerComponent. OnServiceStart must run first, since it creates both
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Entities.Camera;
using SydaVio.Components.ShaderManagerComponent;

namespace SydaVio.Main.Services
{
    /// <summary>
    /// Record of one attached effect, identified by its pooled object and its config section name.
    /// Value equality lets List.Contains and List.Remove find matching records.
    /// </summary>
    internal class FxEffectData
    {
        public readonly string name;
        public readonly GameObject gameObject;

        public FxEffectData(GameObject gameObject, string name)
        {
            this.name = name;
            this.gameObject = gameObject;
        }

        public override bool Equals(object obj)
        {
            FxEffectData other = obj as FxEffectData;

            if (other == null)
            {
                return false;
            }

            return other.gameObject == gameObject && name == other.name;
        }

        public override int GetHashCode()
        {
            // Both fields feed the hash, so two records that Equals treats as equal also produce
            // equal hashes.
            return gameObject.GetHashCode() + name.GetHashCode();
        }
    }


    /// <summary>
    /// Record of a shader task started on a target, identified by task, effect name and tag; the
    /// tag is stored in the type field.
    /// </summary>
    internal class ShaderEffectData
    {
        public readonly string name;
        public readonly string type;
        public readonly ShaderEffect shaderTask;

        public ShaderEffectData(ShaderEffect shaderTask, string name, string type)
        {
            this.shaderTask = shaderTask;
            this.name = name;
            this.type = type;
        }

        public override bool Equals(object obj)
        {
            ShaderEffectData other = obj as ShaderEffectData;

            if (other == null)
            {
                return false;
            }

            return other.shaderTask == shaderTask && name == other.name && type == other.type;
        }

        public override int GetHashCode()
        {
            return shaderTask.GetHashCode() + name.GetHashCode() + type.GetHashCode();
        }
    }

    public class FXService : BaseService
    {
        /// <summary>
        /// A target's key is added with its first effect. The key is removed when the whole target
        /// is detached or when its list becomes empty.
        /// </summary>
        private Dictionary<GameObject, List<FxEffectData>> fxData;
        private Dictionary<GameObject, List<ShaderEffectData>> shaderData;

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            fxData = new Dictionary<GameObject, List<FxEffectData>>();
            shaderData = new Dictionary<GameObject, List<ShaderEffectData>>();
        }

        /// <summary>
        /// Processes the effects in order. A missing config accessor for the path ends the whole
        /// call, while a missing section only skips that name. Any exception is logged and stops
        /// the remaining names; effects attached before the failure stay attached and recorded.
        /// </summary>
        public void AttachEffects(GameObject target, string path, params string[] effects)
        {
            try
            {
                for (int i = 0; i < effects.Length; i++)
                {
                    XmlConfigAccessor xaccessor = XmlConfigDatabase.GetConfigAccessor(path);

                    if (xaccessor == null)
                    {
                        return;
                    }

                    XmlSectionAccessor config = xaccessor.GetSection(effects[i]);

                    if (config != null)
                    {
                        // The object is fetched before the duplicate check, so for a duplicate
                        // name it is fetched and immediately released again.
                        GameObject effect = GameController.instance.pooler
                                .Fetch(config.GetString("fx_effect", ""), true);

                        FxEffectData effectData = new FxEffectData(effect, effects[i]);

                        // A target holds at most one effect per name. A second attach of the same
                        // name returns the new object straight to the pooler.
                        if (fxData.ContainsKey(target) && fxData[target].Any(d => d.name == effectData.name))
                        {
                            GameController.instance.pooler.Release(effectData.gameObject);
                        }
                        else
                        {
                            // fx_place lists candidate anchor names separated by '|', and the
                            // first one found on the target wins. For example, "hand_r|spine" uses
                            // spine only when hand_r is not found. If no name resolves, parent
                            // stays null.
                            string[] places =
                            config.GetString("fx_place", "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                            Transform parent = null;

                            for (int j = 0; j < places.Length; j++)
                            {
                                parent = target.transform.FindTransformByNameForFx(places[j]);

                                if (parent != null)
                                {
                                    break;
                                }
                            }

                            // Local mode parents the effect to the anchor and applies
                            // localPosition and localRotation, each of which needs at least three
                            // values. Global mode does not reparent the effect. It copies the
                            // anchor's world position, swapping in the terrain height at that x
                            // and z when grounded is set, so it needs a resolved anchor.
                            if (!config.GetBool("globalPosition", false))
                            {
                                float[] localPosition = config.GetFloatArray("localPosition");
                                float[] localRotation = config.GetFloatArray("localRotation");

                                effectData.gameObject.transform.parent = parent;
                                effectData.gameObject.transform.localPosition = new Vector3(localPosition[0], localPosition[1],
                                                                        localPosition[2]);
                                effectData.gameObject.transform.localRotation = Quaternion.Euler(localRotation[0], localRotation[1],
                                                                        localRotation[2]);
                            }
                            else
                            {
                                float[] localRotation = config.GetFloatArray("localRotation");

                                effectData.gameObject.transform.position = config.GetBool("grounded", false)
                                    ? new Vector3(parent.position.x,
                                        GameController.instance.worldFacade.GetHeight(parent.position.x, parent.position.z),
                                        parent.position.z)
                                        : parent.position;
                                effectData.gameObject.transform.rotation =
                                    Quaternion.Euler(localRotation[0], localRotation[1], localRotation[2]);
                            }

                            // hasAnimator requires an Animator component on the effect object.
                            if (config.GetBool("hasAnimator", false))
                            {
                                effectData.gameObject
                                    .GetComponent<Animator>()
                                    .CrossFadeIfExist(config.GetString("animationNameStart", ""), 0, 0);
                            }

                            // Passes the target's game entity to the effect's IFxable, if it has
                            // one.
                            StartIfXableComponent(target, effectData.gameObject);

                            // Creates the target's list when this is its first effect.
                            if (fxData.ContainsKey(target) && !fxData[target].Contains(effectData))
                            {
                                fxData[target].Add(effectData);
                            }
                            else
                            {
                                fxData.Add(target, new List<FxEffectData>() { effectData });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Stops and forgets every effect on the target. An empty path returns before anything is
        /// touched, which leaves the records in place. Otherwise the records are dropped at once,
        /// while the coroutines finish the effects over the following frames.
        /// </summary>
        public void DeattachEffects(GameObject target, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (fxData.ContainsKey(target))
            {
                List<FxEffectData> effects = fxData[target];

                for (int i = 0; i < effects.Count; i++)
                {
                    GameController.instance.StartCoroutine(
                        StopParticle(effects[i].gameObject, effects[i].name, path));
                }

                fxData.Remove(target);
            }
        }

        // Только для дополнительно лениво навешиваемых эффектов
        public void DeattachEffects(GameObject target, string path, params string[] effects)
        {
            // Stops only the named effects, and deletes the target's entry once its last effect is
            // gone. Matches are collected first and removed afterwards, because removing inside
            // the index loop would shift later items under i and skip them.
            if (fxData.ContainsKey(target))
            {
                List<FxEffectData> affectedData = fxData[target];
                List<FxEffectData> removeList = new List<FxEffectData>();

                // Определяем что убирать
                for (int i = 0; i < affectedData.Count; i++)
                {
                    for (int j = 0; j < effects.Length; j++)
                    {
                        if (affectedData[i].name == effects[j])
                        {
                            GameController.instance.StartCoroutine(
                                StopParticle(affectedData[i].gameObject, affectedData[i].name, path));

                            removeList.Add(affectedData[i]);
                        }
                    }
                }

                for (int i = 0; i < removeList.Count; i++)
                {
                    affectedData.Remove(removeList[i]);
                }

                if (affectedData.Count == 0)
                {
                    fxData.Remove(target);
                }
                else
                {
                    fxData[target] = affectedData;
                }
            }
        }

        /// <summary>
        /// Winds an effect down in stages read from its config section. It waits
        /// change_parrent_timeout seconds, moves the effect under the current camera's parent, and
        /// waits prestop_timeout. It then stops every IFxable on the effect and plays
        /// animationNameEnd if hasAnimator is set. Finally it waits timeout seconds and releases
        /// the object to the pooler. A missing path, name, object, config or section ends the
        /// coroutine before any of these steps.
        /// </summary>
        public IEnumerator StopParticle(GameObject mGameObject, string name, string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(name))
            {
                yield break;
            }

            if (mGameObject == null)
            {
                yield break;
            }

            XmlConfigAccessor localConfigAccessor =
                XmlConfigDatabase.GetConfigAccessor(path);

            if (localConfigAccessor == null)
            {
                yield break;
            }

            XmlSectionAccessor localConfig = localConfigAccessor.GetSection(name);

            if (localConfig == null)
            {
                yield break;
            }

            if (localConfig.GetFloat("change_parrent_timeout", 0) > 0)
            {
                yield return new WaitForSeconds(localConfig.GetFloat("change_parrent_timeout", 0));
            }

            GameObject fxGameObject = mGameObject;
            // Moving the effect off the target's hierarchy means it no longer follows the target
            // during the remaining stages.
            fxGameObject.transform.parent = CameraEntity.current.cachedTransform.parent;

            if (localConfig.GetFloat("prestop_timeout", 0) > 0)
            {
                yield return new WaitForSeconds(localConfig.GetFloat("prestop_timeout", 0));
            }

            IFxable[] fxables = mGameObject.GetComponents<IFxable>();

            for (int j = 0; j < fxables.Length; j++)
            {
                fxables[j].Stop();
            }

            if (localConfig.GetBool("hasAnimator", false))
            {
                fxGameObject
                    .GetComponent<Animator>()
                    .CrossFadeIfExist(localConfig.GetString("animationNameEnd", ""), 0, 0);
            }

            yield return new WaitForSeconds(localConfig.GetFloat("timeout", 0));
            GameController.instance.pooler.Release(fxGameObject);
        }

        /// <summary>
        /// GetComponent returns the first IFxable only. An effect without one starts with no call.
        /// </summary>
        private void StartIfXableComponent(GameObject target, GameObject tmpGameObject)
        {
            IFxable fxable = tmpGameObject.GetComponent<IFxable>();

            if (fxable != null)
            {
                fxable.StartFX(target.GetGameEntity());
            }
        }

        /// <summary>
        /// Creates a shader task from the classPath in the effect's config section, queues it on
        /// the target's manager under the tag, and records it. Returns without doing anything when
        /// the target has no ShaderManagerComponent, when path or effect is empty, or when the
        /// config or section is missing.
        /// </summary>
        public void StartShaderEffect(GameObject target, string path, string effect, string tag = "Untagged")
        {
            if (target.GetComponent<ShaderManagerComponent>() == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(effect))
            {
                return;
            }

            XmlConfigAccessor localConfigAccessor =
                XmlConfigDatabase.GetConfigAccessor(path);

            if (localConfigAccessor == null)
            {
                return;
            }

            XmlSectionAccessor localConfig = localConfigAccessor.GetSection(effect);

            if (localConfig == null)
            {
                return;
            }

            string classPath = localConfig.GetString("classPath", "");
            Type type = CodeLoader.instance.LoadClass(classPath);
            // The as cast gives null for a class that is not a ShaderEffect, and AddTask is then
            // skipped.
            ShaderEffect shaderTask = Activator.CreateInstance(type) as ShaderEffect;
            ShaderEffectData effectData = new ShaderEffectData(shaderTask, effect, tag);

            if (shaderData.ContainsKey(target) && shaderData[target].Contains(effectData))
            {
                return;
            }

            ShaderManagerComponent manager = target.GetComponent<ShaderManagerComponent>();

            if (manager != null && shaderTask != null)
            {
                manager.AddTask(shaderTask, localConfig, tag);
            }

            if (shaderData.ContainsKey(target) && !shaderData[target].Contains(effectData))
            {
                shaderData[target].Add(effectData);
            }
            else
            {
                shaderData.Add(target, new List<ShaderEffectData>() { effectData });
            }
        }

        /// <summary>
        /// Stops every recorded task on the target whose name and tag both match. For example,
        /// stopping "burn" with the default tag leaves a "burn" started under another tag running.
        /// A target whose list empties is removed from shaderData.
        /// </summary>
        public void StopShaderEffect(GameObject target, string effect, string tag = "Untagged")
        {
            if (target.GetComponent<ShaderManagerComponent>() == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(effect))
            {
                return;
            }

            if (shaderData.ContainsKey(target))
            {
                List<ShaderEffectData> effects = shaderData[target];
                List<ShaderEffectData> removeList = new List<ShaderEffectData>();

                // Определяем что убирать
                for (int i = 0; i < effects.Count; i++)
                {
                    if (effects[i].name == effect && effects[i].type == tag)
                    {
                        ShaderManagerComponent manager = target.GetComponent<ShaderManagerComponent>();
                        if (manager != null)
                        {
                            manager.StopTask(effects[i].shaderTask);
                        }

                        removeList.Add(effects[i]);
                    }
                }

                // Removal happens after the scan so the index loop above sees every record.
                for (int i = 0; i < removeList.Count; i++)
                {
                    effects.Remove(removeList[i]);
                }

                if (effects.Count == 0)
                {
                    shaderData.Remove(target);
                }
                else
                {
                    shaderData[target] = effects;
                }
            }
        }
    }
}
