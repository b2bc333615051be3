// Stand-in for Unity's Renderer (UnityEngine): materials and shadow settings as plain state.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        // As in Unity, the first use of `material(s)` gives this renderer its own copies of the shared materials.
        public Material material { get { return materials.Length > 0 ? shared[0] : null; } set { sharedMaterial = value; instanced = true; } }
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]);
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }
    }
}
