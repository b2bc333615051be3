using UnityEngine;

namespace Assets.Scripts.goliath.core.utils
{
    // Highlights an object (GameObjectExtensions.ToggleHighlight) through its renderers' flash colour and value,
    // the shader flash that HighlightMaterialsComponent also drives.
    public class HLightWrapper : MonoBehaviour
    {
        /// <summary>
        /// Red until SetColor is called; a new colour shows only at the next On or Off.
        /// </summary>
        private Color color = Color.red;

        public void SetColor(Color c)
        {
            color = c;
        }

        public void On()
        {
            Apply(1f);
        }

        public void Off()
        {
            Apply(0f);
        }

        private void Apply(float value)
        {
            // Inactive children are included, so parts hidden now flash too. Renderer.materials
            // gives each renderer its own material copies, so shared materials elsewhere stay
            // untouched.
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material m in r.materials)
                {
                    m.SetColor("_FlashColor", color);
                    m.SetFloat("_FlashValue", value);
                }
            }
        }
    }
}
