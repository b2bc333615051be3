/*
 * Loads lists of candidate strings, grouped under biome filters, from an XML document, and picks a
 * random entry among the groups whose filter matches where the player stands. TargetFilter reads a
 * comma-separated biome attribute and compares it with the group of the world room under the
 * player. TargetList keeps one filter and one string array per filter element in the same order,
 * so index i links a filter to its items.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using SydaVio;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.WorldGenerator.Containers;
using Apex.WorldGeometry;
using System.Linq;

namespace SydaVio.Services
{
    public class TargetFilter
    {
        private string[] bioms;

        public TargetFilter(XmlNode filter)
        {
            // Empty parts are dropped, so an empty or missing attribute yields no biomes and Pass
            // never succeeds.
            bioms = filter.GetStringAttribute("biom", "").Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool Pass()
        {
            // A "*" entry passes anywhere, without reading the player position.
            if (Array.IndexOf(bioms, "*") > -1)
                return true;

            Transform playerTransform = (GameController.instance.playerEntity).cachedTransform;
            float posx = playerTransform.position.x;
            float posz = playerTransform.position.z;
            var worldRoom = GameController.instance.worldFacade.roomDistribution.GetRoom(posx, posz);
            if (worldRoom != null)
            {
                // The room is looked up from the player's x and z position. If there is no room
                // there, the filter fails.
                return Array.IndexOf(bioms, worldRoom.GetGroup()) > -1;
            }

            return false;
        }
    }

    public class TargetList
    {
        TargetFilter[] filters;
        XmlNodeList[] nodes;
        List<string[]> items;

        public TargetList(XmlDocument listDocument)
        {
            XmlNodeList filtersNodes = listDocument.DocumentElement.SelectNodes("filter");

            filters = new TargetFilter[filtersNodes.Count];
            nodes = new XmlNodeList[filtersNodes.Count];
            items = new List<string[]>();

            for(int i = 0; i < filtersNodes.Count; i++)
            {
                TargetFilter filter = new TargetFilter(filtersNodes[i]);
                filters[i] = filter;

                // Each child node of the filter element becomes one item, using its inner text.
                nodes[i] = filtersNodes[i].ChildNodes;

                string[] newItems = new string[nodes[i].Count];

                for (int ii = 0; ii < nodes[i].Count; ii++)
                {
                    newItems[ii] = nodes[i][ii].InnerText;
                }

                items.Add(newItems);
            }
        }

        /// <summary>
        /// Достать рандомный item с учетом всех фильтров
        /// </summary>
        /// <returns></returns>
        public string GetRandomItem()
        {
            List<string> rnd = new List<string>();

            for(int i = 0; i < filters.Length; i++)
            {
                if (filters[i].Pass() && items[i].Length > 0)
                {
                    // The pick has two stages: one random item from each passing group, then one
                    // of those picks. Each passing non-empty group therefore has an equal chance
                    // regardless of size; groups of 1 and 9 items each win 50% of the time.
                    rnd.Add(items[i][UnityEngine.Random.Range(0, items[i].Length)]);
                }
            }

            if (rnd.Count > 0)
            {
                return rnd[UnityEngine.Random.Range(0, rnd.Count)];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Достать рандомный item с учетом всех фильтров и проверкой на существование тега в мире, рекомендуется использовать везде.
        /// </summary>
        /// <returns></returns>
        public string GetRandomItemExistingInWorld()
        {
            // Unlike GetRandomItem, every item in every passing group is a candidate if its tag
            // exists in the world, so larger groups carry more weight. Returns null when nothing
            // qualifies.
            List<string> rnd = new List<string>();

            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i].Pass() && items[i].Length > 0)
                {
                    for (int ii = 0; ii < items[i].Length; ii++)
                    {
                        if (GameController.instance.streamController.tagDatabase.IsTagExists(items[i][ii]))
                        {
                            rnd.Add(items[i][ii]);
                        }
                    }
                }
            }

            if (rnd.Count > 0)
            {
                return rnd[UnityEngine.Random.Range(0, rnd.Count)];
            }
            else
            {
                return null;
            }
        }
    }
}
