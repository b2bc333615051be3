/*
 * A condition that holds when every listed item name is craftable by a visible recipe, and that
 * outcome is compared with result. For each name, some craft database must contain at least one
 * recipe producing an item of that name, and all such recipes in that same database must be
 * visible. A database holding a hidden matching recipe fails even if it also has a visible one.
 */
using SydaVio.Core;
using SydaVio.Services.Craft;
using SydaVio.Services.Encounters.Conditionals;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Main.Services.Encounters.Conditionals
{
    public class HaveRecipeConditionNode : ConditionalNode
    {
        [XmlAttribute]
        public bool result;

        [XmlArray("items")]
        [XmlArrayItem(typeof(string))]
        public string[] items;

        public HaveRecipeConditionNode()
        {
        }

        public HaveRecipeConditionNode(XmlNode node = null)
            : base(node)
        {
            if (node == null) return;
            var attributeCollection = node.Attributes;
            if (attributeCollection == null) return;

            result = bool.Parse(attributeCollection["result"].Value);
            var childNodes = node.ChildNodes;
            var tmp = new List<string>(childNodes.Count);
            foreach (XmlNode childNode in childNodes)
            {
                tmp.Add(childNode.InnerText);
            }

            items = tmp.ToArray();
        }

        public override bool Check()
        {
            var tmp = new List<bool>();
            for (var i = 0; i < items.Length; i++)
            {
                var craftDatabases = GameController.Service<CraftService>().GetCraftDatabases().Values.ToList();

                // The lambda captures the loop variable i, but Any runs the query inside this
                // iteration, so it still sees the current index.
                tmp.Add(
                    craftDatabases.Select(
                        database =>
                            database.GetRecipes().Where(x => x.GetResultItem(false).Name == items[i])).Any(
                                    recipes => recipes.Any() && recipes.All(x => x.IsVisible())));
            }

            return tmp.All(x => x) == result;
        }
    }
}
