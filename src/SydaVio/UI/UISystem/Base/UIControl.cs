using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace SydaVio.UI.UISystem.Base
{
	/// <summary>
	/// Base for controls owned by a UIWindow. UIWindow.CreateControl sets mainWindow.
	/// </summary>
	public class UIControl : MonoBehaviour
	{
		public bool isFocus;

		public UIWindow mainWindow;

		CanvasGroup group;

		public virtual void Awake()
		{
			group = this.gameObject.GetComponent<CanvasGroup>();
		}

		/// <summary>
		/// This function should set active/deactive state of cotnrol.
		/// </summary>
		/// <param name="flag">If set to <c>true</c> flag.</param>
		public virtual void SetActive(bool flag)
		{
			// If Awake found no CanvasGroup, one is added on first use, so raycasts and
			// interaction follow the active flag.
			this.gameObject.SetActive(flag);
            if (group == null)
            {
                group = this.gameObject.AddComponent<CanvasGroup>();
            }
			if (group != null)
			{
				group.blocksRaycasts = flag;
				group.interactable = flag;
			}

		}

		/// <summary>
		/// True when no raycast hit is this object itself. Hits on its child objects count as
		/// outside.
		/// </summary>
		public bool IsCursorOutOfControl()
		{
			PointerEventData pEvent = new PointerEventData(EventSystem.current);  
			pEvent.position = Input.mousePosition;



			List<RaycastResult> results   =  new List<RaycastResult>();

			EventSystem.current.RaycastAll(pEvent,results);

			for(int i =0;i<results.Count;i++)
			{
				if(results[i].gameObject == this.gameObject)
				{
					return false;
				}
			}

			return true;
		}




		/// <summary>
		/// Looks up the window and control by name through UIWindowServices. Returns null when the
		/// control is missing or is not a T.
		/// </summary>
		public T GetControl<T>(string window, string path) where T : UIControl
		{
            return Core.GameController.Service<Services.UIWindowServices>().GetWindowByName(window).GetControlByName(path) as T;

		}
		/// <summary>
		/// Returns the first control of type T in the owning window, or null when there is no
		/// window.
		/// </summary>
		public T GetControl<T>() where T:UIControl
		{
			if (mainWindow != null)
			{
				return mainWindow.GetControl<T>();
			}
			return null;
		}

		public T GetControl<T>(string control) where T: UIControl
		{
			if(mainWindow == null)
			{
				Debug.LogWarning("Not window founded for control:"+control);
				return null;
			}
			else
			{
				return (mainWindow.GetControlByName(control) as T);
			}
		}


		/// <summary>
		/// If focused control will receive controller messages.
		/// </summary>
		/// <param name="flag">If set to <c>true</c> flag.</param>
		public virtual void SetFocus(bool flag)
		{
			isFocus = flag;
		}

		/// <summary>
		/// If true SpecialUpdate function will be called from window.
		/// </summary>
		/// <returns><c>true</c>, if special update was needed, <c>false</c> otherwise.</returns>
		public virtual bool NeedSpecialUpdate()
		{
			return false;
		}
		/// <summary>
		/// If this called from window all controls that needed it will be called
		/// </summary>
		public virtual void SpecialUpdate()
		{
		}
	}

}
