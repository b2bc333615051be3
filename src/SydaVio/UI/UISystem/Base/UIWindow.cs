/*
 * Serves as the base window that owns named child controls. CreateControl adds a UIControl
 * component to a child found by path, links it back to the window and stores it under that path;
 * lookup, activation, focus and special updates all go through that dictionary. Subclasses must
 * run base.Awake, so the dictionary and CanvasGroup reference exist before CreateControl.
 * SetActive raises a global event before toggling the object and its CanvasGroup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using SydaVio.Core;


namespace SydaVio.UI.UISystem.Base
{

	public class UIWindow : MonoBehaviour
	{
        public const string EVENT_WINDOW_ACTIVE_CHANGED = "EVENT_WINDOW_ACTIVE_CHANGED";

		public Dictionary<string, UIControl> controls;



        protected CanvasGroup mf;
		public virtual void Awake()
		{
			controls = new Dictionary<string, UIControl>();
			mf = gameObject.GetComponent<CanvasGroup>();
		}

		public T CreateControl<T>(string uiObjectName) where T :UIControl
		{
			return CreateControl(typeof(T), uiObjectName) as T;
        }

		public UIControl CreateControl(Type type, string uiObjectName)
		{
			var route = transform.Find(uiObjectName);
			if(route == null)
			{
				Debug.LogError("Object:"+ uiObjectName+" in "+this.name + " not Found!!");
                return null;
			}

			// type must derive from UIControl; the added component is linked back so control-side
			// lookups can reach this window.
			UIControl control = route.gameObject.AddComponent(type) as UIControl;
			control.mainWindow = this;

			if(controls == null)
				Debug.Log("You need base.Awake() in child class");

			// Dictionary.Add throws on a repeated key, so each path can be registered only once
			// per window.
			controls.Add(uiObjectName, control);
			return control;
		}

		public T GetControl<T>() where T:UIControl
		{
			// Returns the first control of type T in dictionary enumeration order, or null if
			// there is none.
			foreach(var pair in controls)
			if(pair.Value is T)
			{
				return pair.Value as T;
			}

			return default(T);
		}

        public UIControl GetControlByName(string uiObjectName)
        {
            if (controls.ContainsKey(uiObjectName))
                return controls[uiObjectName];
            return null;
    }

		public void SetActiveControl(string name, bool flag)
		{
			UIControl element = GetControlByName(name);
			if (element != null)
				element.SetActive(flag);
		}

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


		public virtual void SetActive(bool flag)
		{
            // The event is raised before the object changes state, with the new flag as its
            // argument.
            GlobalEvents.Execute(EVENT_WINDOW_ACTIVE_CHANGED, flag);
			gameObject.SetActive(flag);
			if(mf != null)
			{
				mf.blocksRaycasts = flag;
				mf.interactable = flag;
			}

		}

		public virtual void ReturnFocus()
		{
			if(previousFocused != null)
			{
				SetFocus(previousFocused);
			}

		}

		private UIControl previousFocused;
		/// <summary>
		/// Records the first focused control as previousFocused, then focuses only the given
		/// control among active controls; inactive controls keep their flag. A later SetFocus,
		/// including one from ReturnFocus, overwrites previousFocused.
		/// </summary>
		public void SetFocus(UIControl control)
		{


			foreach(var pair in controls)
			{
				if(pair.Value.isFocus)
				{
					previousFocused = pair.Value;
					break;
				}
			}
			foreach(var pair in controls)
			{
				if(pair.Value.gameObject.activeInHierarchy)
					pair.Value.SetFocus(control == pair.Value);
			}
		}

		/// <summary>
		/// True if any control asks for a special update; SpecialUpdate then calls only those
		/// controls.
		/// </summary>
		public virtual bool NeedSpecialUpdate()
		{
			if(controls != null)
			foreach(var c in controls.Values)
			{
				if(c.NeedSpecialUpdate())
					return true;
			}
			return false;
		}
		public virtual void SpecialUpdate()
		{
			if(controls != null)
			foreach(var c in controls.Values)
			{
				if(c.NeedSpecialUpdate())
				{
					c.SpecialUpdate();
				}
			}
		}
	}

}
