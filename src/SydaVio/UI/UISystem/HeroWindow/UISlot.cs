/*
 * Drives one inventory cell. Awake finds the icon, focus and color children plus the optional
 * progress and count children, and starts them all hidden. SetItem redraws the cell from an Item:
 * the icon and count when Count > 0, the rarity color child, and a red-yellow-green bar from the
 * item's "progress" data. RemoveItem sends the removal to the owning InventoryGrid or, with no
 * grid, to InventoryService by container name, using this cell's sibling index as the slot number.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	public class UISlot : MonoBehaviour
	{
		protected Item m_Item;
		protected Image m_Icon;
		protected Text m_Text;
		protected Image m_Focus;
		protected Image m_CellImage;
		private Image m_Progress;
		private Transform[] m_Colors;

		public InventoryGrid grid;
		public string container;

		public virtual void Awake()
		{
			this.m_CellImage = GetComponent<Image>();
			m_Icon = this.transform.Find("icon").GetComponent<Image>();
			m_Icon.enabled = false;
			m_Focus = this.transform.Find("focus").GetComponent<Image>();
			m_Focus.enabled = false;

			// Every child of "color" is one rarity marker, matched by name in EnableColor.
			m_Colors = new Transform[transform.Find("color").childCount];
			for (int i = 0; i < this.transform.FindChild("color").childCount; i++)
			{
				m_Colors[i] = this.transform.FindChild("color").GetChild(i);
			}
			this.DisableColors();

			// The progress and count children are optional; later code checks both for null before
			// use.
			if (this.transform.Find("progress") != null)
			{
				m_Progress = this.transform.Find("progress").GetComponent<Image>();
				m_Progress.enabled = false;
			}
			if (this.transform.Find("count") != null)
			{
				m_Text = this.transform.Find("count").GetComponent<Text>();
				m_Text.enabled = false;
			}
		}

		public void DisableColors()
		{
			for (int i = 0; i < m_Colors.Length; i++)
			{
				m_Colors[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Activates only the child whose name equals color exactly; a null or unmatched name hides
		/// them all.
		/// </summary>
		public void EnableColor(string color)
		{
			for (int i = 0; i < m_Colors.Length; i++)
			{
				if (m_Colors[i].name == color)
				{
					m_Colors[i].gameObject.SetActive(true);
				}
				else
				{
					m_Colors[i].gameObject.SetActive(false);
				}
			}
		}

		public void SetEnabledProgressBar(bool flag)
		{
			if (m_Progress != null)
			{
				m_Progress.enabled = flag;
			}
		}

		public virtual void SetItem(Item item)
		{
			this.m_Item = item;
			// A null item or one with Count 0 or less hides the icon and the count.
			if (m_Item != null && this.m_Item.Count > 0)
			{
				m_Icon.enabled = true;
				m_Icon.sprite = m_Item.GetItemIconForInventory();
				if (m_Text != null)
				{
					m_Text.enabled = true;
					m_Text.text = m_Item.Count.ToString();
				}
			}
			else
			{
				m_Icon.enabled = false;
				if (m_Text != null)
				{
					m_Text.enabled = false;
				}
			}
			// Resets the bar color and icon tint first, so the previous item's tint does not stay
			// on an item without progress.
			if (m_Progress != null)
				m_Progress.color = Color.green;
			m_Icon.color = Color.white;
			if (m_Progress != null)
			{
				m_Progress.enabled = false;
				// IsEmpty also requires a non-null Name, so a counted item with no name shows no
				// bar.
				if (!IsEmpty() && item.data != null && item.data.Contains("progress"))
				{
					SetProgress((float)item.data["progress"]);
				}
			}
			if (m_Item != null && this.m_Item.Count > 0)
			{
				EnableColor(item.GetRareColor());
			}
			else
			{
				EnableColor(null);
			} 
		}

		public void SetProgress(float value)
		{
			// Zero or negative progress returns early and leaves the bar hidden as SetItem left
			// it.
			if (value <= 0)
				return;

			if (m_Progress != null)
			{
				m_Progress.enabled = true;
				m_Progress.fillAmount = Mathf.Clamp01(value);
				// Two-part ramp: 0.75 gives t = 0.5, halfway from yellow to green; 0.25 gives t2 =
				// 0.5, halfway from red to yellow. The icon tint moves from red to white with the
				// same value.
				if (Mathf.Clamp01(value) >= 0.5f)
				{
					float t = (Mathf.Clamp01(value) - 0.5f) / 0.5f;
					m_Progress.color = Color.Lerp(Color.yellow, Color.green, t);
				}
				else
				{
					float t2 = Mathf.Clamp01(value) / 0.5f;
					m_Progress.color = Color.Lerp(Color.red, Color.yellow, t2);
				}
				m_Icon.color = Color.Lerp(Color.red, Color.white, value);
			}
		}

		public Item GetItem()
		{
			return this.m_Item;
		}

		public bool IsEmpty()
		{
			// A cell counts as empty when it has no item, a count of 0 or less, or a null name.
			return this.m_Item == null || this.m_Item.Count <= 0 || this.m_Item.Name == null;
		}

		public void SetColor(Color color)
		{
			m_Focus.color = color;
			m_CellImage.color = color;
		}

		/// <summary>
		/// Focus and cell image swap, so exactly one of the two is visible.
		/// </summary>
		public void SetFocus(bool flag)
		{
			this.m_Focus.enabled = flag;
			this.m_CellImage.enabled = !flag;
		}

		/// <summary>
		/// Reloads the count for this item name from InventoryService and redraws the cell, which
		/// hides it when the count drops to 0.
		/// </summary>
		public void UpdateGadgetCount()
		{
			if (m_Item != null && !string.IsNullOrEmpty(m_Item.Name))
			{
				m_Item.Count = GameController.Service<InventoryService>().GetItemCount(m_Item.Name);
				SetItem(m_Item);
			}
		}

		/// <summary>
		/// The slot number is this cell's sibling index, so the cells' order in the hierarchy must
		/// match the slot order in the grid or container.
		/// </summary>
		public void RemoveItem(int count = 1)
		{
			if (grid != null)
			{
				grid.RemoveFromSlot(transform.GetSiblingIndex(), count);
			}
			else
			{
				GameController.Service<InventoryService>().RemoveFromSlot(container, transform.GetSiblingIndex(), count);
			}
		}
	}
}
