/*
 * At start, loads every XML file under data/config/lists/, including subfolders, into a TargetList
 * keyed by the file name without its extension. Random picks are then answered by that name. Two
 * files with the same base name in different folders would give the same key, and Dictionary.Add
 * throws on the second one.
 */
using System.IO;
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

namespace SydaVio.Services
{
    public class TargetListService : BaseService
    {
        Dictionary<string, TargetList> lists;

        public TargetListService()
        {
            lists = new Dictionary<string, TargetList>();
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            string[] files = Directory.GetFiles(PathUtils.GetPath("data/config/lists/"), "*.xml", SearchOption.AllDirectories);
            foreach (string fileName in files)
            {
                XmlDocument document = new XmlDocument();

                document.XmlResolver = new XmlDummyResolver();

                string listName = Path.GetFileNameWithoutExtension(fileName);
                
                document.Load(fileName);

                lists.Add(listName, new TargetList(document));
            }
        }

        public string GetRandomItem(string name)
        {
            // An unknown name returns null, the same result as a list with no matching item.
            if (!lists.ContainsKey(name))
                return null;

            return lists[name].GetRandomItem();
        }

        public string GetRandomItemExistingInWorld(string name)
        {
            // Also returns null for a null or empty name, where ContainsKey alone would throw on
            // null.
            if (lists == null || string.IsNullOrEmpty(name) || !lists.ContainsKey(name))
                return null;

            return lists[name].GetRandomItemExistingInWorld();
        }
    }
}
