/*
 * A condition on the sub-quests of one named main quest: every listed sub-quest must report
 * complete, and that outcome is compared with result. The main quest is looked up only among
 * current quests. If it is not there, Check returns false whatever result says.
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
    public class DoneSubQuestConditionNode : ConditionalNode
    {
        [XmlAttribute]
        public string mainQuestName;

        [XmlAttribute]
        public bool result;

        [XmlArray("items")]
        [XmlArrayItem(typeof(string))]
        public string[] items;

        public DoneSubQuestConditionNode()
        {
        }

        public DoneSubQuestConditionNode(XmlNode node = null)
            : base(node)
        {
            if (node == null) return;
            var attributeCollection = node.Attributes;
            if (attributeCollection == null) return;

            // Both the mainQuestName and result attributes are required here, and a missing one
            // throws.
            mainQuestName = attributeCollection["mainQuestName"].Value;
            result = bool.Parse(attributeCollection["result"].Value);
            var childNodes = node.ChildNodes;
            var tmp = new List<string>();
            foreach (XmlNode childNode in childNodes)
            {
                tmp.Add(childNode.InnerText);
            }

            items = tmp.ToArray();
        }

        public override bool Check()
        {
            var quest = GameController.Service<QuestManager>().GetCurrentQuests().Find(x => x.GetName() == mainQuestName);

            if (quest == null) return false;

            // Each name is matched against the main quest's own sub-quest list from GetQuests, in
            // item order.
            var tmp = items.Select(subQuestName => quest.GetQuests().Find(subQuest => subQuest.GetName() == subQuestName).IsComplete()).ToList();

            return tmp.All(x => x) == result;
        }
    }
}
