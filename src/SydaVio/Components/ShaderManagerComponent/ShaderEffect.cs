/*
 * Defines shader effects that yield, per frame, a map from shader property name to ShaderData for
 * renderers of one tag under a source object. Start reads the section's parallel keys, priority
 * and values arrays, as in the sample XML, and collects matching renderers; Init classifies each
 * value as a colour when it contains '#' and as a float otherwise. The base effect returns its map
 * unchanged and completes at once; ShaderEffectBySpeed eases toward the targets without
 * completing, and ShaderEffectByTime interpolates from captured start values over a configured
 * time with per-key delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Components.ShaderManagerComponent
{
    /*<shaders>
       <burning keys="_Burn, _Color" values="0.7798508, #0e170eff" priority="0"/>
       <normal keys="_Burn, _Color" values="1.4, #FFFFFFFF" priority="0"/>
  </shaders>
   */
    public class ShaderEffect
    {
        protected string name;
        public string tag;
        protected int[] priority;
        protected string[] keys;
        protected string[] types;
        protected string[] values;
        protected GameObject source;
        protected XmlSectionAccessor config;
        protected List<Renderer> renderers;
        /// <summary>
        /// Becomes true only after Init finds at least one renderer.
        /// </summary>
        protected bool isStarted;
        /// <summary>
        /// Reused output map; the subclasses clear and refill it on every Tick.
        /// </summary>
        protected Dictionary<string, ShaderData> result;

        public virtual void Start(GameObject gameObject, XmlSectionAccessor config, string tag)
        {
            result = new Dictionary<string, ShaderData>();
            source = gameObject;
            this.tag = tag;
            this.config = config;
            this.name = config.sectionName;
            keys = config.GetStringArray("keys");
            priority = config.GetIntArray("priority");
            values = config.GetStringArray("values");
            InitRenderers();
        }

        protected void InitRenderers()
        {
            InitRenderers(out renderers);
        }

        /// <summary>
        /// Takes mesh and skinned renderers in the source hierarchy, inactive ones included, that
        /// carry the effect's tag, skipping any whose material shader name contains "Basic".
        /// </summary>
        private void InitRenderers(out List<Renderer> renderers)
        {
            MeshRenderer[] meshRenderers = source.GetComponentsInChildren<MeshRenderer>(true);
            SkinnedMeshRenderer[] skinnedMeshRenderers = source.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            renderers = new List<Renderer>();
            for(int i = 0;i < meshRenderers.Length;i++)
            {
                if(meshRenderers[i].material.shader.name.Contains("Basic"))
                    continue;
                if(meshRenderers[i].CompareTag(tag))
                    renderers.Add(meshRenderers[i]);
            }
            for(int i = 0;i < skinnedMeshRenderers.Length;i++)
            {
                if(skinnedMeshRenderers[i].material.shader.name.Contains("Basic"))
                    continue;
                if(skinnedMeshRenderers[i].CompareTag(tag))
                    renderers.Add(skinnedMeshRenderers[i]);
            }
        }

        public virtual Dictionary<string,ShaderData> Tick()
        {
            return result;
        }

        public virtual bool IsComplete()
        {
            return true;
        }

        public string GetName()
        {
            return name;
        }

        public override bool Equals(object obj)
        {
            ShaderEffect v = obj as ShaderEffect;
            if (v == null)
                return false;
            // Name is compared by value, source and the priority array by reference.
            return v.name  == name && v.priority == priority && v.source == source;
        }

        public override int GetHashCode()
        {
            return name.GetHashCode() + priority.GetHashCode() + source.GetHashCode();
        }
        public virtual void Init()
        {
            // With no renderers Init returns before setting isStarted or types, so the subclasses'
            // Tick keeps retrying.
            if (renderers.Count < 1)
            {
                return;
            }
            isStarted = true;
            types = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Contains("#"))
                {
                    types[i] = "color";
                }
                else
                {
                    types[i] = "value";
                }
            }
        }
    }

    public class ShaderEffectBySpeed : ShaderEffect
    {
        private float time;
        private float speed;

        /// <summary>
        /// isStarted is reset before Init so it ends true only if renderers were found.
        /// </summary>
        public override void Start(GameObject gameObject, XmlSectionAccessor config, string tag)
        {
            base.Start(gameObject, config, tag);
            time = 0;
            isStarted = false;
            Init();
            speed = config.GetFloat("speed",0);
        }

        public override Dictionary<string,ShaderData> Tick()
        {
            result.Clear();
            time += Time.deltaTime;
            // Until Init succeeds, renderers are re-collected and Init retried once more than a
            // second has passed; each such frame yields null, and time restarts at 0 on retry.
            if (!isStarted)
            {
                if (!(time > 1))
                    return null;
                InitRenderers();
                Init();
                time = 0;
                return null;
            }
            // A missing, empty or partly destroyed renderer list is rebuilt and Init rerun, and
            // the frame yields null.
            if ((renderers == null || renderers.Count == 0) || renderers.Any(x => x == null))
            {
                InitRenderers();
                Init();
                return null;
            }
            for (int i = 0; i < values.Length; i++)
            {
                switch (types[i])
                {
                    case "color":
                        Color color;
                        ColorUtility.TryParseHtmlString(values[i], out color);
                        // Each frame moves the first renderer's current value a fraction deltaTime
                        // × speed toward the target; speed 5 at 0.02 s per frame closes 10% of the
                        // remaining gap.
                        Color result = Color.Lerp(renderers[0].material.GetColor(keys[i]), color, Time.deltaTime * speed);
                        ShaderData data = new ShaderData { ShaderType = 0, ShaderColor = result, Priority = priority[i] };
                        this.result.Add(keys[i], data);
                        break;
                    case "value":

                        float value = Mathf.Lerp(renderers[0].material.GetFloat(keys[i]), float.Parse(values[i]), Time.deltaTime * speed);
                        ShaderData data1 = new ShaderData { ShaderType = 1, ShaderValue = value, Priority = priority[i] };
                        this.result.Add(keys[i], data1);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Never completes, so the manager keeps it until StopTask or StopAllTasks removes it.
        /// </summary>
        public override bool IsComplete()
        {
            return false;
        }
    }

    public class ShaderEffectByTime : ShaderEffect
    {
        private float time;
        /// <summary>
        /// Start values captured by Init, one per key, from the first renderer's material.
        /// </summary>
        private List<object> beginList;

        /// <summary>
        /// Per-key wait in seconds, read from "delay", before that key starts changing.
        /// </summary>
        protected float[] delay;
        public override void Start(GameObject gameObject, XmlSectionAccessor config, string tag)
        {
            base.Start(gameObject, config, tag);
            delay = config.GetFloatArray("delay");
            time = 0;
            isStarted = false;
            beginList = new List<object>();
            Init();
        }
        public override Dictionary<string, ShaderData> Tick()
        {
            result.Clear();
            time += Time.deltaTime;
            if (!isStarted)
            {
                if (!(time > 1))
                    return null;
                InitRenderers();
                Init();
                time = 0;
                return null;
            }

            bool isExistDestroyed = false;
            if (renderers != null && renderers.Count > 0)
            {
                for (int i = 0; i < renderers.Count; i++)
                {
                    if (renderers[i] == null)
                    {
                        isExistDestroyed = true;
                        break;
                    }
                }
            }

            if ((renderers == null || renderers.Count == 0) || isExistDestroyed)
            {
                InitRenderers();
                Init();
                return null;
            }
            for (int i = 0; i < values.Length; i++)
            {
                // Keys whose delay hasn't passed are left out of the map, so this effect sets
                // nothing for them yet.
                if (time < delay[i])
                    continue;
                // step runs 0 to 1 from the key's delay to the configured total time; delay 0.5,
                // time 2 and elapsed 1.25 give (1.25 − 0.5) / 1.5 = 0.5.
                float step = Mathf.Clamp01((time - delay[i]) / (config.GetFloat("time", 0) - delay[i]));
                switch (types[i])
                {
                    case "color":
                        Color color;
                        ColorUtility.TryParseHtmlString(values[i], out color);
                        // The captured start value is used when its entry has the expected type,
                        // otherwise the material's current value.
                        Color begin = beginList[i] is Color ? (Color)beginList[i] : renderers[0].material.GetColor(keys[i]);
                        Color result = Color.Lerp(begin,color , step);
                        ShaderData data = new ShaderData { ShaderType = 0, ShaderColor = result, Priority = priority[i] };
                        this.result.Add(keys[i], data);
                        break;
                    case "value":
                        float valueBegin = beginList[i] is float ? (float)beginList[i] : renderers[0].material.GetFloat(keys[i]);
                        float value = Mathf.Lerp(valueBegin, float.Parse(values[i]), step);
                        ShaderData data1 = new ShaderData { ShaderType = 1, ShaderValue = value, Priority = priority[i] };
                        this.result.Add(keys[i], data1);
                        break;
                }
            }
            return this.result;
        }

        public override bool IsComplete()
        {
            // Completes once elapsed time, counted from the reset after the first successful Init,
            // passes the configured total.
            return time > config.GetFloat("time", 0);
        }
        /// <summary>
        /// Classifies values like the base Init and also captures each key's current value from the
        /// first renderer as its interpolation start.
        /// </summary>
        public override void Init()
        {
            if (renderers.Count < 1)
            {
                return;
            }
            isStarted = true;
            types = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Contains("#"))
                {
                    types[i] = "color";
                    beginList.Add(renderers[0].material.GetColor(keys[i]));
                }
                else
                {
                    types[i] = "value";
                    beginList.Add(renderers[0].material.GetFloat(keys[i]));
                }
            }
        }
    }
}
