/*
 * Shooting notification window whose Text and Image children are looked up by name in Awake and
 * filled through the two UpdateData overloads.
 */
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.StoryWindow
{
    class UIWeaponShootingNotifyWindow: UIWindow
    {
        Text text;
        Image image;

        public override void Awake()
        {
            base.Awake();
            text = base.transform.FindChild("Text").GetComponent<Text>();
            image = base.transform.FindChild("Image").GetComponent<Image>();
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
        }

        /// <summary>
        /// Sets the message and sprite; colours are left as they were.
        /// </summary>
        public void UpdateData(string textData, Sprite iconImage)
        {
            text.text = textData;
            image.sprite = iconImage;
        }

        /// <summary>
        /// Applies one colour to both text and image without changing the sprite.
        /// </summary>
        public void UpdateData(string textData, Color c)
        {
            text.text = textData;
            text.color = c;
            image.color = c;
        }
    }
}
