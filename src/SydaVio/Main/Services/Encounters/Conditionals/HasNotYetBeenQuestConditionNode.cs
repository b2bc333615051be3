/*
 * A condition that holds while no quest named questName appears among the done quests, and that
 * outcome is compared with result. For example, done quests {A, B} with questName C give true, so
 * Check returns true when result is true. The name comes from the single questName attribute, not
 * from a child item list.
 */
using SydaVio.Core;
using SydaVio.Services.Encounters.Conditionals;
using SydaVio.Services.Quest;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Main.Services.Encounters.Conditionals
{
    public class HasNotYetBeenQuestConditionNode : ConditionalNode
    {
        [XmlAttribute]
        public string questName;

        [XmlAttribute]
        public bool result;

        public HasNotYetBeenQuestConditionNode()
        {
        }

        public HasNotYetBeenQuestConditionNode(XmlNode node = null)
            : base(node)
        {
            if (node == null) return;
            var attributeCollection = node.Attributes;
            if (attributeCollection == null) return;

            questName = attributeCollection["questName"].Value;
            result = bool.Parse(attributeCollection["result"].Value);
        }

        public override bool Check()
        {
            // An empty done list satisfies the test through the first clause.
            var test = GameController.Service<QuestManager>().GetDoneQuests().Count == 0 
                || GameController.Service<QuestManager>().GetDoneQuests().All(item => item.GetName() != questName);
            return test == result;
        }
    }
}
