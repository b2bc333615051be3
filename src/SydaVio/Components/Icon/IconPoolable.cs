using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Components.Icon
{
    // A pooled AI icon (AiIconService): hidden while in its pool; shown, it follows its owner at an offset
    // and goes back to the pool when hidden or when the owner is gone.
    public class IconPoolable : MonoBehaviour
    {
        private Transform owner;
        private Vector3 offset;
        private bool shown;

        /// <summary>
        /// Starts hidden so that a freshly pooled icon shows nothing until ShowIcon.
        /// </summary>
        public void Awake()
        {
            SetVisible(false);
        }

        public void ShowIcon(GameObject owner, Vector3 position, float scale)
        {
            this.owner = owner.transform;
            offset = position;
            transform.localScale = Vector3.one * scale;
            transform.position = this.owner.position + offset;
            shown = true;
            SetVisible(true);
        }

        public void HideIcon()
        {
            owner = null;
            shown = false;
            SetVisible(false);
            GameController.instance.pooler.Release(gameObject);
        }

        public void LateUpdate()
        {
            if (!shown)
            {
                return;
            }
            // A destroyed owner compares equal to null in Unity, so the icon hides itself and goes
            // back to the pool instead of following a dead transform.
            if (owner == null)
            {
                HideIcon();
                return;
            }
            transform.position = owner.position + offset;
        }

        private void SetVisible(bool visible)
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = visible;
            }
        }
    }
}
