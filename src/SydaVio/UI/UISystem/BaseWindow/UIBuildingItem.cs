/*
 * One row of the building list, tied to a recipe name: it shows the building's icon, its name and
 * its built and possible counts, greys out recipes that cannot be built now, and lights its
 * background when focused.
 */
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.BaseWindow {
    internal class UIBuildingItem : MonoBehaviour {
        private Image m_Icon;
        private Text m_Text;
        private Image m_Image;

        private string m_Recipe;

        /// <summary>
        /// The row's own Image is its focus highlight; the icon and the name are looked up as named
        /// children.
        /// </summary>
        public void Awake() {
            m_Image = GetComponent<Image>();

            m_Icon = transform.FindChild("icon").GetComponent<Image>();
            m_Text = transform.FindChild("name").GetComponent<Text>();
        }

        public void Setup(string building) {
            m_Recipe = building;
            
            m_Icon.sprite = GameController.Service<PlayerBaseService>().GetIconForBuilding(building);            

            Refresh();
        }

        public void Refresh() {
            string buildName = GameController.Service<PlayerBaseService>().GetTextName(m_Recipe);
            int count = GameController.Service<PlayerBaseService>().GetCount(m_Recipe);
            int possibleCount = GameController.Service<PlayerBaseService>().GetPossibleCount(m_Recipe);

            // With count 1 and possibleCount 3, the label ends in " [1/3]".
            m_Text.text = T._(buildName) + string.Format(" [{0}/{1}]", count, possibleCount);

            if (GameController.Service<PlayerBaseService>().CanBuild(m_Recipe)) {
                m_Text.color = Color.white;
            } else {
                m_Text.color = new Color(0.7f, 0.7f, 0.7f);
            }
        }

        public string GetBuilding() {
            return m_Recipe;
        }

        public void SetFocus(bool focus) {
            // Only alpha changes, so an unfocused row keeps its layout while its background
            // becomes invisible.
            m_Image.color = new Color(1, 1, 1, focus ? 1 : 0);
        }
    }
}
