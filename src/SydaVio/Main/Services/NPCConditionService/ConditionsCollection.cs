/*
 * A named group of conditional nodes read from XML. Load sizes the array to every child node and
 * fills it in document order through ConditionalNode.LoadCondition. NPCConditionService.DoAction
 * treats the group as passing only when all its conditions check true, so an empty group passes.
 */
using SydaVio.Services.Encounters.Conditionals;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Main.Services.NPCConditionService
{
    [Serializable]
    public class ConditionsCollection
    {
        [XmlAttribute]
        public string name;

        [XmlArray("conditions")]
        [XmlArrayItem(typeof(ConditionalNode))]
        public ConditionalNode[] conditions;

        public static ConditionsCollection Load(XmlNode node)
        {
            var data = new ConditionsCollection()
            {
                conditions = new ConditionalNode[node.ChildNodes.Count]
            };

            if(node.Attributes != null)
                data.name = node.Attributes["name"].Value;

            var i = 0;
            foreach(XmlNode conditionNode in node.ChildNodes)
            {
                data.conditions[i] = ConditionalNode.LoadCondition(conditionNode);
                i++;
            }

            return data;
        }
    }
}
