/*
 * Fills a fixed set of child slots with the items that a selected recipe needs. Awake caches each
 * child's transform, the Image under its "Image" child and its first Text, finds components-header
 * two levels up, and hides every slot. On each EVENT_BUILD_SELECTED all slots are hidden again,
 * then one slot is shown per required item with its icon and its have/need amount. The header is
 * shown only when at least one item is required.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.BaseWindow {
    class UIBuildingRequiredComponents : UIControl {

        Transform[] m_Transforms;
        Image[] m_Images;
        Text[] m_Texts;
        GameObject m_Header;

        public override void Awake() {
            base.Awake();

            m_Transforms = new Transform[transform.childCount];
            m_Images = new Image[m_Transforms.Length];
            m_Texts = new Text[m_Transforms.Length];

            for (int i = 0; i < m_Transforms.Length; i++) {
                m_Transforms[i] = transform.GetChild(i);

                m_Images[i] = m_Transforms[i].Find("Image").GetComponentInChildren<Image>();
                m_Texts[i] = m_Transforms[i].GetComponentInChildren<Text>();
            }

            m_Header = transform.parent.parent.FindChild("components-header").gameObject;

            GlobalEvents.AttachToEvent(UIBuildingList.EVENT_BUILD_SELECTED, (eventName, objects) => {
                Reset();
                string recipe = (string)objects[0];
                Item[] items = GameController.Service<PlayerBaseService>().GetRequireItems(recipe);

                if (items == null || items.Length == 0) {
                    m_Header.SetActive(false);
                } else {
                    m_Header.SetActive(true);
                }


                // Item i goes into slot i, so a recipe may need at most as many items as there are
                // child slots; a null array leaves every slot hidden.
                for (int i = 0; items != null && i < items.Length; i++) {
                    m_Transforms[i].gameObject.SetActive(true);
                    m_Images[i].sprite = items[i].GetItemIconForInventory();

                    int count = GameController.Service<InventoryService>().GetItemCount(items[i].Name);

                    // Having 2 of 5 gives "<color=red>2/5</color>" followed by the name, a
                    // rich-text tag that paints the amount red; having enough drops the tag.
                    // Amounts above 1 use T.Many with the name key.
                    if (count >= items[i].Count) {
                        m_Texts[i].text = string.Format("{0}/{1} {2}",
                                GameController.Service<InventoryService>().GetItemCount(items[i].Name),
                                items[i].Count,
                                items[i].Count > 1 ? T.Many(items[i].GetTextNameKey()) : items[i].GetTextName()
                            );
                    } else {
                        m_Texts[i].text = string.Format("<color=red>{0}/{1}</color> {2}",
                                    GameController.Service<InventoryService>().GetItemCount(items[i].Name),
                                    items[i].Count,
                                    items[i].Count > 1 ? T.Many(items[i].GetTextNameKey()) : items[i].GetTextName()
                                );
                    }                                        
                }                
            });            

            Reset();
        }

        public void Reset() {
            for (int i = 0; i < m_Transforms.Length; i++) {
                m_Transforms[i].gameObject.SetActive(false);
            }
        }
    }
}
