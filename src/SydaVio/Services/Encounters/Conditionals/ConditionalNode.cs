/*
 * Base encounter condition: Check returns true unless a subclass overrides it. LoadCondition
 * builds a subclass from an XML element whose class attribute names the type. The XmlInclude list
 * lets XmlSerializer handle those subtypes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Services.Encounters.Conditionals  {
	[XmlInclude(typeof(SydaVio.Main.Services.Encounters.Conditionals.CurrentQuestConditionNode))]
	[XmlInclude(typeof(SydaVio.Main.Services.Encounters.Conditionals.DoneQuestConditionNode))]
	[XmlInclude(typeof(SydaVio.Main.Services.Encounters.Conditionals.DoneSubQuestConditionNode))]
	[XmlInclude(typeof(SydaVio.Main.Services.Encounters.Conditionals.HasNotYetBeenQuestConditionNode))]
	[XmlInclude(typeof(SydaVio.Main.Encounters.Conditionals.HaveItemConditionalNode))]
	[XmlInclude(typeof(SydaVio.Main.Services.Encounters.Conditionals.HaveRecipeConditionNode))]
	public class ConditionalNode {
		public ConditionalNode() {
		}

		public ConditionalNode(XmlNode node) {
			
		}

		public virtual bool Check() {
			return true;
		}
		
		/**
		 * Load condition node via reflection
		 */
		public static ConditionalNode LoadCondition(XmlNode node) {
			string className = node.Attributes["class"].Value;
			// The type is built with the node as its only argument, so each subclass needs a
			// constructor taking an XmlNode; a type that is not a ConditionalNode yields null.
			ConditionalNode conditionNode = Activator.CreateInstance(CodeLoader.instance.LoadClass(className), new object[] {node}) as ConditionalNode;
			return conditionNode;
		}
	}
}
