/*
 * A quest condition that holds when every listed quest is among the current quests and not yet
 * complete, and that outcome is compared against result. With result false the condition inverts
 * and holds when at least one listed quest fails the test. With no items the list test is true, so
 * Check returns result itself.
 */
using SydaVio.Core;
using SydaVio.Services.Encounters.Conditionals;
using SydaVio.Services.Quest;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Main.Services.Encounters.Conditionals
{
    public class CurrentQuestConditionNode : ConditionalNode
    {
        [XmlAttribute]
        public bool result;

        [XmlArray("items")]
        [XmlArrayItem(typeof(string))]
        public string[] items;

        public CurrentQuestConditionNode()
        {
        }

        public CurrentQuestConditionNode(XmlNode node = null) : base(node)
        {
            if (node == null) return;
            var attributeCollection = node.Attributes;
            if (attributeCollection == null) return;

            // bool.Parse throws unless the text is true or false (case-insensitive), and a missing
            // result attribute throws before that.
            result = bool.Parse(attributeCollection["result"].Value);
            var childNodes = node.ChildNodes;
            var tmp = new List<string>(childNodes.Count);
            // Every child node, of any node type, adds its InnerText as one quest name, in
            // document order.
            foreach (XmlNode childNode in childNodes)
            {
                tmp.Add(childNode.InnerText);
            }

            items = tmp.ToArray();
        }

        public override bool Check()
        {
            var tmpResults = new List<bool>();
            
            for (var i = 0; i < items.Length; i++)
            {
                var tmpQuest = GameController.Service<QuestManager>().GetCurrentQuests().Find(x => x.GetName() == items[i]);
                tmpResults.Add(tmpQuest != null && !tmpQuest.IsComplete());
            }
            return tmpResults.All(x => x) == result;
        }
    }
}
