/*
 * Encounter condition on the player's inventory, loaded from XML either by the serializer or by
 * hand from an XmlNode. Each entry of items has the form "itemId:count". Check fails the
 * requirement as soon as one item is held fewer times than its count, and result decides which
 * outcome counts as true.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services.Encounters.Conditionals;

namespace SydaVio.Main.Encounters.Conditionals
{
    public class HaveItemConditionalNode : ConditionalNode
    {
        [XmlArray("items")]
        [XmlArrayItem(typeof(string))] public string[] items;

        [XmlAttribute] public bool result;

        public HaveItemConditionalNode()
        {
        }

        /// <summary>
        /// Each child node's inner text becomes one entry of items; when attributes exist, the
        /// result attribute is parsed with Boolean.Parse.
        /// </summary>
        public HaveItemConditionalNode(XmlNode node = null)
            : base(node)
        {
            if (node != null)
            {
                XmlNodeList xmlNodeList = node.ChildNodes;

                List<string> itemsTemp = new List<string>(xmlNodeList.Count);
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    itemsTemp.Add(xmlNode.InnerText);
                }

                items = itemsTemp.ToArray();

                XmlAttributeCollection attributeCollection = node.Attributes;
                if (attributeCollection == null) return;

                result = Boolean.Parse(attributeCollection["result"].Value);
            }
        }

        /// <summary>
        /// Example: with items {"gem:3"} and result true, holding 2 gems returns false and holding
        /// 3 or more returns true; with result false the answers swap. Entries without exactly one
        /// id and one count are skipped, and an empty list returns result.
        /// </summary>
        public override bool Check()
        {
            for (int i = 0; i < items.Length; i++)
            {
                string[] val = items[i].Split(new []{':' }, StringSplitOptions.RemoveEmptyEntries);
                if (val.Length == 2)
                {
                    if (GameController.Service<InventoryService>().GetItemCount(val[0]) < Int32.Parse(val[1]))
                    {
                        return !result;
                    }
                }
            }
            
            return result;
        }
    }
}
