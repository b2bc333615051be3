using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.goliath.fx
{
    // Fades a blood decal out: its materials keep their "_Alpha" for `delay` seconds, then lose it over
    // `duration`; when the component is removed the alpha comes back for the pooled object's next use.
    public class FadeOutShader : MonoBehaviour
    {
        public float delay = 10f;
        public float duration = 7f;

        private float time;
        private readonly List<Material> materials = new List<Material>();
        private readonly List<float> alphas = new List<float>();

        public void Start()
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material m in r.materials)
                {
                    materials.Add(m);
                    // Each material's own alpha is remembered so fading scales it instead of
                    // overwriting it; materials without _Alpha count as 1.
                    alphas.Add(m.HasProperty("_Alpha") ? m.GetFloat("_Alpha") : 1f);
                }
            }
        }

        public void Update()
        {
            time += Time.deltaTime;
            // Example with delay 10 and duration 7: alpha stays full until 10 s, is halved at 13.5
            // s and reaches 0 at 17 s.
            SetAlpha(1f - Mathf.Clamp01((time - delay) / duration));
        }

        public void OnDestroy()
        {
            // Puts the remembered alpha back so the pooled decal shows again when reused.
            SetAlpha(1f);
        }

        private void SetAlpha(float factor)
        {
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].SetFloat("_Alpha", alphas[i] * factor);
            }
        }
    }
}
