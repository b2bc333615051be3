/*
 * Drives one on-screen sensor widget, found in the scene by the name BodySensor. OnServiceStart
 * caches the widget's canvas group, fill, text and icon, and starts it hidden. UpdateSensor then
 * shows the widget and fills in its contents. OnServiceStart must run first, because UpdateSensor
 * and ShowSensor use the cached references without null checks.
 */
using SydaVio.Services;
using UnityEngine.UI;
using UnityEngine;

namespace SydaVio.Main.Services
{
    public class BodySensorService : BaseService
    {
        private CanvasGroup canvasGroup;
        private Image fill;
        private Text text;
        private Image icon;

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            GameObject gameObject = GameObject.Find("BodySensor");
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;

            fill = gameObject.transform.FindChild("fill").GetComponent<Image>();
            text = gameObject.GetComponentInChildren<Text>();
            icon = gameObject.transform.FindChild("icon").GetComponent<Image>();
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();
        }

        public void UpdateSensor(string message, float value)
        {
            ShowSensor();
            text.text = message;
            fill.fillAmount = value;
            // The message doubles as the icon file name, so a message of "heat" loads
            // data/textures/icons/sensor/heat.png.
            icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(
                string.Format("data/textures/icons/sensor/{0}.png", message));
        }

        public void HideSensor()
        {
            // The null guard lets HideSensor be called before OnServiceStart has cached the group.
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0;
            }
        }

        public void ShowSensor()
        {
            canvasGroup.alpha = 1;
        }
    }
}
