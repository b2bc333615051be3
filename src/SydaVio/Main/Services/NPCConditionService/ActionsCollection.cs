/*
 * A named group of encounter actions read from XML. Load sizes the array to all child nodes of the
 * element and fills it in document order through ActionNode.LoadAction.
 */
using SydaVio.Services.Encounters.Actions;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Main.Services.NPCConditionService
{
    [Serializable]
    public class ActionsCollection
    {
        [XmlAttribute]
        public string name;

        [XmlArray("actions")]
        [XmlArrayItem(typeof(ActionNode))]
        public ActionNode[] actions;

        public static ActionsCollection Load(XmlNode node)
        {
            var data = new ActionsCollection()
            {
                actions = new ActionNode[node.ChildNodes.Count]
            };

            // A missing name attribute throws here. DoAction runs this collection when its name
            // equals the name of the winning condition collection.
            if (node.Attributes != null)
                data.name = node.Attributes["name"].Value;

            var i = 0;
            foreach (XmlNode actionNode in node.ChildNodes)
            {
                data.actions[i] = ActionNode.LoadAction(actionNode);
                i++;
            }

            return data;
        }
    }
}
