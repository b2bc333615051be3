/*
 * Holds an NPC's rule set: an array of named condition collections and an array of named action
 * collections, paired by name in NPCConditionService.DoAction.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Main.Services.NPCConditionService
{
    [Serializable]
    public class NonPlayerBehaviorCondition
    {
        [XmlArray("ConditionsCollection")]
        [XmlArrayItem(typeof(ConditionsCollection))]
        public ConditionsCollection[] conditions;

        [XmlArray("ActionsCollection")]
        [XmlArrayItem(typeof(ActionsCollection))]
        public ActionsCollection[] actions;

        /// <summary>
        /// Builds two empty collections of each kind. The loop bound comes from actions but covers
        /// conditions too, because both arrays have length 2.
        /// </summary>
        public NonPlayerBehaviorCondition()
        {
            conditions = new ConditionsCollection[2];
            actions = new ActionsCollection[2];
            for(int i = 0; i < actions.Length; i++)
            {
                conditions[i] = new ConditionsCollection();
                actions[i] = new ActionsCollection();
            }
        }

        /// <summary>
        /// Reads the first child element named ConditionsCollection and the first named
        /// ActionsCollection, and each of their child nodes becomes one collection, in document
        /// order. When an element is absent, its array stays null.
        /// </summary>
        public NonPlayerBehaviorCondition(XmlNode configNode)
        {
            if (configNode["ConditionsCollection"] != null)
            {
                var childNodes = configNode["ConditionsCollection"].ChildNodes;
                conditions = new ConditionsCollection[childNodes.Count];
                var i = 0;
                foreach (XmlNode conditionNode in childNodes)
                {
                    conditions[i] = ConditionsCollection.Load(conditionNode);
                    i++;
                }
            }
            if (configNode["ActionsCollection"] != null)
            {
                var childNodes = configNode["ActionsCollection"].ChildNodes;
                actions = new ActionsCollection[childNodes.Count];
                var i = 0;
                foreach (XmlNode actionNode in childNodes)
                {
                    actions[i] = ActionsCollection.Load(actionNode);
                    i++;
                }
            }
        }
    }
}
