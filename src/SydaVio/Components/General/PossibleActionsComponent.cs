/*
 * Holds the entity's action names from the "action" config array and returns one by index,
 * clamping out-of-range indexes to the first or last entry.
 */
using System;
using System.Linq;

using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.General
{
	public class PossibleActionsComponent: BaseComponent
	{
		string defaultAction = "attack";
		string[] actions = new string[] { };

		public override void Awake ()
		{
			base.Awake ();
			LoadActions ();
            OnReset();
		}

		public bool ContainsAction(string action)
		{
			return actions.Contains(action);
		}

        public override void OnReset()
        {
        }

		public void LoadActions()
		{
			string[] actionList = Entity.config.GetStringArray("action");
			actions = (actionList != null) ? actionList : new string[0] ;
		}

		public string GetAction(int idx)
		{
			// With no actions the result is an empty string. For a clamped index, a null entry
			// falls back to "attack"; for example, idx 7 on ["a", null] returns "attack". A null
			// entry at an in-range index is returned as it is.
			if (actions.Length == 0)
				return "";

			if (idx < 0)
				return (actions[0]!=null) ? actions[0] : defaultAction;

			if (idx >= actions.Length)
				return (actions[actions.Length-1] != null) ? actions[actions.Length-1] : defaultAction;

			return actions [idx];
		}

		public void SetActions(string[] actions)
		{
			this.actions = actions;
		}

	}
}
