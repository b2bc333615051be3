/*
 * Applies queued shader effects to an object's renderers every frame. AddTask starts an effect and
 * queues it; Update, which on its first run and after SelectCharacter collects renderers and
 * starts the configured default effects, ticks every task, groups the returned maps by task tag,
 * and for each known key writes the top-priority value to the first material of matching
 * renderers. Finished tasks are dropped after values are applied, and the grouping is cleared each
 * frame, so values persist only in the materials.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Effects;
using UnityEngine;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.Services;

namespace SydaVio.Components.ShaderManagerComponent
{
    public class ShaderManagerComponent : BaseComponent
    {
        /// <summary>
        /// Property names Update pushes; a key an effect yields outside this list is never applied.
        /// </summary>
        private string[] keys;
        private List<ShaderEffect> tasks;
        private List<Material[]> originalMaterials;
        private Dictionary<string, List<Dictionary<string, ShaderData>>> dictionary = new Dictionary<string, List<Dictionary<string, ShaderData>>>();
        /// <summary>
        /// Reused across frames; holds the tasks that reported completion in the current Update.
        /// </summary>
        private List<ShaderEffect> list = new List<ShaderEffect>(5);
        private List<Renderer> renderers;


        /// <summary>
        /// True until the first Update; SelectCharacter sets it again to redo renderer collection
        /// and default effects.
        /// </summary>
        private bool init = true;
        public override void Awake()
        {
            base.Awake();
            keys = new[] {"_SpecColor", "_RimColor", "_GlowColor", "_RimPower", "_Shininess", "_Burn", "_Blend", "_TintColor", "_ShowNormalMap", "_ReflectColor", "_Fresnel", "_GlowLineAnimationColor", "_Color", "_Range"};
            tasks = new List<ShaderEffect>();
        }

        private void StartDefaultEffect()
        {
            Character.MechMakerComponent mmc = gameObject.GetComponent<Character.MechMakerComponent>();
            // Mechs with all four details fitted pair each detail sub-type p[i] with
            // DamageEffect.bodyTypes[i] and take start effects and "shaderEffectsBankPath" from
            // that detail's config; other entities use their own startShaderEffects and
            // "shaderEffectBank".
            if (mmc != null && mmc.GetHeadDetail() != null && mmc.GetBodyDetail() != null && mmc.GetHandsDetail() != null && mmc.GetLegsDetail() != null)
            {
                string[] p = new string[] { mmc.GetHeadDetail().sub_type, mmc.GetBodyDetail().sub_type, mmc.GetHandsDetail().sub_type, mmc.GetLegsDetail().sub_type };
                for (int i = 0; i < DamageEffect.bodyTypes.Length; i++)
                {
                    IniSectionAccessor config = GameController.Service<MechDetailService>().GetConfig(mmc.MechType, p[i], DamageEffect.bodyTypes[i]);
                    string[] effects = config.GetStringArray("startShaderEffects");
                    for (int j = 0; j < effects.Length; j++)
                    {
                        GameController.Service<FXService>().StartShaderEffect(gameObject, config.GetString("shaderEffectsBankPath", ""), effects[j], DamageEffect.bodyTypes[i]);
                    }
                }
            }
            else
            {
                string[] effects = Entity.config.GetStringArray("startShaderEffects");
                for (int i = 0; i < effects.Length; i++)
                {
                    GameController.Service<FXService>().StartShaderEffect(gameObject, Entity.config.GetString("shaderEffectBank", ""), effects[i]);
                }
            }
        }

        /// <summary>
        /// Unlike the ShaderEffect version this ignores tags; SetMaterialValues filters by tag when
        /// writing.
        /// </summary>
        private void InitRenderers(out List<Renderer> renderers)
        {
            MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
            SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            renderers = new List<Renderer>();
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i].material.shader.name.Contains("Basic"))
                    continue;
                renderers.Add(meshRenderers[i]);
            }
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                if (skinnedMeshRenderers[i].material.shader.name.Contains("Basic"))
                    continue;
                renderers.Add(skinnedMeshRenderers[i]);
            }
        }

        /// <summary>
        /// Chooses, among one tag's maps, the entry for key with strictly highest priority, so the
        /// earliest map wins a tie and nothing is written when no map has the key. Type 0 writes a
        /// colour and type 1 a float to materials[0] of renderers whose tag matches, or of all
        /// renderers for "Untagged", when IsShader accepts that material.
        /// </summary>
        public void SetMaterialValues(string key, List<Dictionary<string, ShaderData>> dictList, string tag)
        {
            ShaderData d = null;
            int priority = int.MinValue;
            for (int i = 0; i < dictList.Count; i++)
            {
                if (dictList[i].ContainsKey(key))
                {
                    var instance = dictList[i][key];
                    if (instance.Priority > priority)
                    {
                        priority = instance.Priority;
                        d = instance;
                    }
                }
            }
            if (d == null)
                return;
            switch (d.ShaderType)
            {
                case 0:
                    for (int i = 0; i < renderers.Count; i++)
                    {
                        if (renderers[i].CompareTag(tag) || tag.Equals("Untagged"))
                        {
                            if (IsShader(renderers[i].materials[0]))
                            {
                                renderers[i].materials[0].SetColor(key, d.ShaderColor);
                            }
                        }
                    }
                    break;
                case 1:
                    for (int i = 0; i < renderers.Count; i++)
                    {
                        if (renderers[i].CompareTag(tag) || tag.Equals("Untagged"))
                        {
                            if (IsShader(renderers[i].materials[0]))
                            {
                                renderers[i].materials[0].SetFloat(key, d.ShaderValue);
                            }
                        }
                    }
                    break;
            }

        }
        /// <summary>
        /// Only shaders whose names start with one of these three prefixes are written to.
        /// </summary>
        private static bool IsShader(Material n)
        {
            return (n.shader.name.StartsWith("Goliath/General") || n.shader.name.StartsWith("Goliath/Invisible")) ||
                   n.shader.name.StartsWith("Effects/AlphaBlended");
        }

        public void Update()
        {
            if (init)
            {
                init = false;
                InitRenderers(out renderers);
                StartDefaultEffect();
            }

            list.Clear();
            for (int i = 0; i < tasks.Count; i++)
            {
                // A null result means the effect is waiting on renderers; nothing is grouped for
                // it this frame, but its completion is still checked.
                var d = tasks[i].Tick();
                if (d != null)
                {
                    if (dictionary.ContainsKey(tasks[i].tag))
                    {
                        dictionary[tasks[i].tag].Add(d);
                    }
                    else
                        dictionary.Add(tasks[i].tag, new List<Dictionary<string, ShaderData>> { d });
                }
                if (tasks[i].IsComplete())
                {
                    list.Add(tasks[i]);
                }
            }
            for (int i = 0; i < keys.Length; i++)
            {
                foreach (var v in dictionary)
                    SetMaterialValues(keys[i], v.Value, v.Key);
            }

            // Removal follows the apply loop, so a task's last frame of values is still written.
            for (int i = 0; i < list.Count; i++)
            {
                tasks.Remove(list[i]);
            }
            dictionary.Clear();
        }

        public void StopTask(ShaderEffect instance)
        {
            if (instance == null)
                return;
            if (tasks.Contains(instance))
                tasks.Remove(instance);
        }

        public void StopAllTasks()
        {
            tasks.Clear();
        }

        public void AddTask(ShaderEffect instance, XmlSectionAccessor config, string tag)
        {
            if (instance == null)
                return;
            if (!tasks.Contains(instance))
            {
                instance.Start(gameObject, config, tag);
                tasks.Add(instance);
            }
        }

        /// <summary>
        /// Stores each renderer's materials array by index; RestoreMaterials assigns them back by
        /// the same index, so it needs this call first on the same renderer list.
        /// </summary>
        public void CopyMaterials()
        {
            originalMaterials = new List<Material[]>(renderers.Count);
            for (int i = 0; i < renderers.Count; i++)
            {
                originalMaterials.Add(renderers[i].materials);
            }
        }

        public void RestoreMaterials()
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].materials = originalMaterials[i];
            }
        }

        /// <summary>
        /// Only re-arms initialisation; renderers and default effects are redone on the next
        /// Update.
        /// </summary>
        public void SelectCharacter()
        {
            init = true;
        }

        public void DeselectCharacter()
        {
        }
    }
}
