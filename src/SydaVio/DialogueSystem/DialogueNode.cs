using System.Collections.Generic;
using GoliathScriptMachine;
using System;
using System.Xml.Serialization;

namespace SydaVio.DialogueSystem
{
	[Serializable]
	public class DialogueNode
	{
		// for select dialog by name from transition
		[XmlAttribute("name")]
		public string name;

		// if node cant be show (this a action) then controled , then use gds code
		[XmlAttribute("gds")]
		public string gds;

		// icon for text
		[XmlAttribute("icon")]
		public string icon;

		// if controled=true then the node only performs the action, but does not draw
		[XmlAttribute("controled")]
		public bool controled;

		/// <summary>
		/// Built from the gds path by LoadAllGDS; stays null when gds is empty or that file does
		/// not exist.
		/// </summary>
		[XmlIgnore]
		public ScriptMachine gdsMachine;

		// dialog text
		[XmlText]
		public string content;

		/// <summary>
		/// Reassigned by every Show by name, with the tree's other nodes.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string,string> globalContext;

		public DialogueNode()
		{
			controled = false;
		}
	}
}
