/*
 * Shows one crafting ingredient as the amount the player holds against the amount required, for
 * example "2/5", along with the item's name and inventory icon. Awake caches the child widgets by
 * name. SetupComponent asks InventoryService for the held count and dims the row when the
 * requirement is not met.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using SydaVio;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.UI.Craft {
  public class UICraftComponent : MonoBehaviour {
    private Image componentIcon;
    private Text countText;
    private Text itemName;
    private Image itemIcon;

    /// <summary>
    /// Both icon fields are looked up from the same child named "Image", so they refer to the same
    /// Image component.
    /// </summary>
    public void Awake() {
      componentIcon = transform.FindChild("Image").
        GetComponent<Image>();

      countText = transform.FindChild("Text").
        GetComponent<Text>();

      itemName = transform.FindChild("Text 1").
        GetComponent<Text>();

      itemIcon = transform.FindChild("Image").
        GetComponent<Image>();
    }

    /// <summary>
    /// Call only after Awake has run, because the cached widgets are used without null checks.
    /// </summary>
    public void SetupComponent(Item item) {
      int count = GameController.Service<InventoryService>().
        GetItemCount(item.Name);

      countText.text = String.Format(
          "{0}/{1}",
          GameController.Service<InventoryService>().GetItemCount(item.Name),
          item.Count
          );
      itemName.text = item.GetTextName();
      itemIcon.sprite = item.GetItemIconForInventory();

      // The text colour stays grey in both branches and only its alpha changes. With 2 held of 5
      // required, the text and icon are drawn at half alpha; with 5 or more held, they are drawn
      // at full alpha.
      if(count < item.Count) {
        Color fade = new Color(.5f, .5f, .5f, .5f);
        itemName.color = fade;
        countText.color = fade;
        itemIcon.canvasRenderer.SetAlpha(.5f);
      } else {
        Color fade = new Color(.5f, .5f, .5f, 1f);
        itemName.color = fade;
        countText.color = fade;
        itemIcon.canvasRenderer.SetAlpha(1f);
      }
    }
  }
}
