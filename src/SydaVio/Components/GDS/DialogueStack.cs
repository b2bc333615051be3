/*
 * Keeps a phrase-to-dialogue map on an entity, writes it to the entity's storage under "phrases"
 * on save and reads it back on load.
 */
using SydaVio.Entities.Player;
using System.Collections.Generic;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.GDS
{
	public class DialogueStack : BaseComponent
	{
		public Dictionary<string, string> stack = new Dictionary<string, string>();

		public override void Awake ()
		{
			base.Awake ();
		}

		public void AddPhrase(string phrase, string dialogue)
		{
			// Dictionary.Add throws ArgumentException when the phrase is already present, so a
			// phrase can be added again only after it is removed.
			stack.Add(phrase, dialogue);
		}

		public void RemovePhrase(string phrase, string dialogue)
		{
			stack.Remove(phrase);
		}

		public override void OnSave (SpaceStorage storage)
		{
			base.OnSave (storage);
			storage.SetObject("phrases", stack);
		}

		public override void OnLoad (SpaceStorage storage)
		{
			base.OnLoad (storage);
			// The map is replaced only when storage holds a "phrases" object, so a fresh entity
			// keeps its empty dictionary.
			if (storage.GetObject("phrases") != null)
			{
				stack = storage.GetObject("phrases") as Dictionary<string, string>;
			}
		}
	}
}
