/*
 * Shows saved game slots as a selectable list and reports the chosen slot to the owning load
 * window. UILoadListItem is attached at runtime to every existing child row and holds that row's
 * three text fields and slot data. SetupSlots shows one row per slot, starting from row 0, and
 * hides the rest. The mouse or a gamepad then picks a row, and Select highlights it and calls
 * UILoadWindow.OnSelectSlot. With a gamepad, Select also scrolls the parent ScrollRect to bring
 * the row into view.
 */
namespace SydaVio.UI.UISystem.LoadWindow
{
	using SydaVio.Helpers;
	using SydaVio.Libs.Input;
	using SydaVio.Profile;
	using SydaVio.UI.UISystem.Base;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	/// <summary>
	/// One visible row of the load list, added by UILoadList.Awake rather than placed in the scene.
	/// </summary>
	public class UILoadListItem : MonoBehaviour
	{
		private Text slotNameField;
		private Text timeNameField;
		private Text levelNameField;

		public UserProfile.sSlotData slotData;

		public void Awake()
		{
			// The row object must have children with exactly these names, because each lookup is
			// chained straight into GetComponent.
			slotNameField  = transform.FindChild("slotName").GetComponent<Text>();
			timeNameField  = transform.FindChild("timeName").GetComponent<Text>();
			levelNameField = transform.FindChild("playerLevel").GetComponent<Text>();
		}

		/// <summary>
		/// Relies on Awake having run first, since the fields are filled there; the stored slotData
		/// is what GetSlot and Select hand out.
		/// </summary>
		public void Setup(string slotName, string timeName, string levelName, UserProfile.sSlotData slotData)
		{
			slotNameField.text  = slotName;
			timeNameField.text  = timeName;
			levelNameField.text = levelName;

			this.slotData = slotData;
		}

		public void SetSelected(bool flag)
		{
			// Tints the row's own Image, with one color for the selected row and another for all
			// other rows.
			GetComponent<Image>().color = flag ? new Color(27f / 255f, 84f / 255f, 86f / 255f)
											 : new Color(32f / 255f, 32f / 255f, 32f / 255f);
		}
	}

	public class UILoadList : UIControl
	{
		private UILoadListItem[] listItems;
		private ScrollRect m_ScrollRect;

		public override void Awake()
		{
			base.Awake();

			// The row count is fixed here from the children, so SetupSlots can never show more
			// slots than there are child rows.
			this.listItems = new UILoadListItem[transform.childCount];
			for(int i = 0; i < transform.childCount; i++)
			{
				this.listItems[i] = transform.GetChild(i).gameObject.AddComponent<UILoadListItem>();
				this.listItems[i].gameObject.SetActive(false);
			}

			// The parent must carry the ScrollRect that ScrollToTransform moves.
			m_ScrollRect = transform.parent.GetComponent<ScrollRect>();
		}

		public UserProfile.sSlotData GetSlot()
		{
			if(this.listItems.Length == 0)
				return new UserProfile.sSlotData();
			else
				return this.listItems[mSelected].slotData;
		}

		public void SetupSlots(UserProfile.sSlotData[] slots)
		{
			for(int i = 0; i < listItems.Length; i++)
			{
				if(i < slots.Length)
				{
					this.listItems[i].gameObject.SetActive(true);
					// Row 0 gets the latest-slot label; any later row gets the slot label followed
					// by its index, so row 2 reads "<label> 2".
					this.listItems[i].Setup(
					i > 0 ? T._("_MENU_LOAD_SLOT_NAME") + " " + i : T._("_MENU_LOAD_LATEST_SLOT_NAME"),
					slots[i].date,
					T._("_MENU_LOAD_LEVEL_NAME") + " " + slots[i].playerLevel,
					slots[i]
					);
				}
				else
				{
					this.listItems[i].gameObject.SetActive(false);
				}
			}

			// Selection is reset to the first row on every refill, which also pushes that row's
			// data to the window.
			this.Select(0);
		}

		public void Select(int idx)
		{
			this.mSelected = idx;
			for(int i = 0; i < listItems.Length; i++)
				this.listItems[i].SetSelected(i == idx);

			(mainWindow as UILoadWindow).OnSelectSlot(this.listItems[mSelected].slotData);

			if(InputService.instance.IsGamepad())
				this.ScrollToTransform(listItems[idx].GetComponent<RectTransform>());
		}

		public void Update()
		{
			if(Input.GetMouseButtonDown(0))
			{
				int b = GetItemUnderMouseCursor();
				// Clicking the row that is already selected, or clicking outside every row (-1),
				// changes nothing and plays no sound.
				if(b != mSelected && b > -1)
				{
					Select(b);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
			}
			
			if(InputService.instance.IsGamepad())
				this.ProcessGamepadNavigation();
		}
		
		private int GetItemUnderMouseCursor()
		{
			// Clicks only count while the "loadwindow" input layer passes CheckLayer.
			if(!InputService.instance.CheckLayer("loadwindow"))
				return -1;
			
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			eventData.position = Input.mousePosition;

			List<RaycastResult> results = new List<RaycastResult>();

			EventSystem.current.RaycastAll(eventData, results);

			// A hit counts only if it is on a row's own GameObject; the first result that matches
			// a row decides the index.
			for(int i = 0; i < results.Count; i++)
				for(int j = 0; j < listItems.Length; j++)
					if(results[i].gameObject == listItems[j].gameObject)
						return j;

			return -1;
		}

		private int mSelected = 0;
		/// <summary>
		/// Latch that allows only one step per stick push until the stick comes back near the
		/// center.
		/// </summary>
		private bool isStickMoved = false;

		public void ProcessGamepadNavigation()
		{
			Vector3 input = InputService.instance.LeftStickValues("loadwindow");
			// The stick's vertical axis is read from z. The d-pad is read only while the stick is
			// inside the 0.2 dead zone, and it writes a full -1 or 1 into the same vector.
			if(input.magnitude < 0.2f)
			{
				if(InputService.instance.DPadDawnWasPressed("loadwindow"))
					input.z = -1;

				if(InputService.instance.DPadLeftWasPressed("loadwindow"))
					input.x = -1;

				if(InputService.instance.DPadRightWasPressed("loadwindow"))
					input.x = 1;

				if(InputService.instance.DPadUpWasPressed("loadwindow"))
					input.z = 1;
			}

			// Moves once when the input goes past 0.4 and does not move again until it drops below
			// 0.2. Holding the stick at 0.9 up moves exactly one row. A d-pad tap resets the latch
			// on the next frame. Left and right set the latch but never move the selection.
			if(input.magnitude > 0.4f && !isStickMoved)
			{
				if(input.z > 0.4f)
				{
					MoveSelected(-1);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
				else if(input.z < -0.4f)
				{
					MoveSelected(1);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}

				isStickMoved = true;
			}
			else if(input.magnitude < 0.2f)
				isStickMoved = false;
		}

		private Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint)
		{
			return target.InverseTransformPoint(worldPoint);
		}

		private Vector3 GetWidgetWorldPoint(RectTransform target)
		{
			// Shifts from the pivot to the rect center. For pivot (0,1) and size 200x50, the shift
			// is (100,-25), and the result is then converted to world space through the parent.
			Vector3 pivotVector = new Vector3((0.5f - target.pivot.x) * target.rect.size.x, (0.5f - target.pivot.y) * target.rect.size.y, 0);
			Vector3 localPosition = target.localPosition + pivotVector;
			return target.parent.TransformPoint(localPosition);
		}

		public void ScrollToTransform(RectTransform target)
		{
			Vector3 vector = GetWorldPointInWidget(m_ScrollRect.GetComponent<RectTransform>(), GetWidgetWorldPoint(target));
			Vector3 vector2 = GetWorldPointInWidget(m_ScrollRect.GetComponent<RectTransform>(), GetWidgetWorldPoint(m_ScrollRect.GetComponent<RectTransform>()));
			// Gives the distance from the target's center to the viewport's center, measured in
			// the ScrollRect's local space.
			Vector3 vector3 = vector2 - vector;
			vector3.z = 0f;
			
			if(!m_ScrollRect.horizontal)
				vector3.x = 0f;
			
			if(!m_ScrollRect.vertical)
				vector3.y = 0f;
			
			// Divides that distance by the scrollable range, which is this content's size minus
			// the viewport's size. With content height 500, viewport 200 and an offset of 60, the
			// normalized position changes by 0.2.
			Vector2 b = new Vector2(vector3.x / (base.GetComponent<RectTransform>().rect.size.x - m_ScrollRect.GetComponent<RectTransform>().rect.size.x), vector3.y / (GetComponent<RectTransform>().rect.size.y - m_ScrollRect.GetComponent<RectTransform>().rect.size.y));
			Vector2 vector4 = m_ScrollRect.normalizedPosition - b;
			
			// Clamping keeps the position inside 0..1 unless the ScrollRect allows unrestricted
			// movement.
			if(m_ScrollRect.movementType != ScrollRect.MovementType.Unrestricted)
			{
				vector4.x = Mathf.Clamp01(vector4.x);
				vector4.y = Mathf.Clamp01(vector4.y);
			}
			
			m_ScrollRect.normalizedPosition = vector4;
		}

		public void MoveSelected(int dv)
		{
			int count = 0;
			// Counts the active rows from the top and stops at the first hidden one; this matches
			// SetupSlots, which always activates a leading run of rows.
			for(int i = 0; i < this.listItems.Length; i++)
			{
				if(this.listItems[i].gameObject.activeSelf)
					count++;
				else break;
			}

			if(count == 0) return;

			this.mSelected += dv;
			// Wraps around at both ends: moving -1 from row 0 with 3 rows gives row 2, and moving
			// +1 from row 2 gives row 0.
			if(this.mSelected < 0) this.mSelected = count - 1;
			if(this.mSelected >= count) this.mSelected = 0;

			this.Select(this.mSelected);
		}
	}
}
