/*
 * Drives a fill bar from a 0..1 value and, when StandartBar is set, also fades and slides a marker
 * image found as the "Image" sibling. Awake finds both images. Start stores the marker's starting
 * position, or zeroes the value for a non-standard bar, then marks the bar initialized and draws
 * it. Until Start has run, UpdateValue does nothing. SetValue flashes the images red and fades
 * them back to white whenever the value drops.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using SydaVio.Services;

namespace SydaVio.UI.InGame.Character
{
    public class UICharacterHealthBar : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the bar that is filled. It is clamped only when drawn, so callers may store
        /// values outside 0..1.
        /// </summary>
        public float value = 1;
        /// <summary>
        /// Marker travel in local units at zero value, not a health maximum: at value 0.25 the
        /// marker sits 160 * 0.75 = 120 units right of its start.
        /// </summary>
        public float maxValue = 160;

        public Image bar;
        public Image marker;
        Vector3 originalPosition;
        bool isInitialized;
        public bool StandartBar = true;

        public void Awake()
        {
            bar = GetComponent<Image>();
            marker = transform.parent.FindChild("Image").GetComponent<Image>();
        }

        void Start()
        {
            if (StandartBar)
            {
                originalPosition = marker.rectTransform.localPosition;
            }
            else
                value = 0;
            isInitialized = true;

            UpdateValue();
        }

        void OnEnable()
        {
        }

        public void SetValue(float value)
        {
            // Only decreases flash. Equal or higher values just redraw.
            if (value < this.value)
            {
                bar.canvasRenderer.SetColor(Color.red);
                if (StandartBar)
                {
                    marker.canvasRenderer.SetColor(Color.red);
                    marker.CrossFadeColor(Color.white, 0.5f, true, false);
                }
                bar.CrossFadeColor(Color.white, 0.5f, true, false);
            }
            this.value = value;
            UpdateValue();
        }

        void UpdateValue()
        {
            if (isInitialized)
            {
                bar.fillAmount = Mathf.Clamp01(value);
                
                if (StandartBar)
                {
                    marker.color = new Color(1f, 1f, 1f, value);
                    // The offset grows as the value falls. A full bar leaves the marker at
                    // originalPosition.
                    marker.rectTransform.localPosition = originalPosition + (Vector3.right * maxValue * (1 - Mathf.Clamp01(value)));
                }
            }
        }
    }
}
