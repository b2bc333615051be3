/*
 * Drives one pause menu entry: Awake caches its Text, its "Image" child and its own Image, starts
 * the entry unselected, and sets the label from the id of the UIRefHelper on the same object,
 * replacing any value already in id.
 */
using SydaVio.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.PauseMenu {
    public class UIPauseButton : MonoBehaviour {
        Text header;
        Image flagImage;
        Image backImage;
        public string id;

        public void Awake() {
            header = GetComponentInChildren<Text>();
            flagImage = transform.FindChild("Image").GetComponent<Image>();
            backImage = GetComponent<Image>();

            SetSelected(false);

            id = GetComponent<UIRefHelper>().id;
            header.text = T._(id);
        }

        public void SetSelected(bool flag) {
            header.color = flag ? Color.white : Color.gray;
            flagImage.color = flag ? Color.white : new Color(1, 1, 1, 0);
            backImage.color = flag ? Color.white : new Color(1, 1, 1, 0);
        }
    }
}
