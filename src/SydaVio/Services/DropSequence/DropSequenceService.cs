/*
 * Loads named drop sequences from an XML config and hands out items from them one call at a time.
 * It keeps a used flag on each item and a cursor on each sequence, so progress survives a save.
 * DropSequenceService.Init builds one BaseDropSequence per sequence element, and each sequence
 * holds its DropSequenceItem entries. OnServiceStart then indexes the sequences by name, and
 * GetNextItem and HaveItems look them up in that index. Init must run before OnServiceStart, and
 * lookups return null or false until the index is filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.Main.Services;
using SydaVio.UI.UISystem;
using UnityEngine;

namespace SydaVio.Services.DropSequence
{
	[Serializable]
	public class DropSequenceItem
	{
		[XmlAttribute("name")]
		public string item;

		[XmlAttribute("count")]
		public int count;

		[XmlAttribute("once")]
		public bool once;

		[XmlAttribute("used")]
		public bool used;

        [XmlAttribute("chance")]
        public float chance;

        public DropSequenceItem() {}

		/// <summary>
		/// Builds an entry from config. Count defaults to 1 and int.Parse throws on non-numeric
		/// text; chance defaults to 1, and used always starts false.
		/// </summary>
		public DropSequenceItem(XmlNode node)
		{
			item = node.GetStringAttribute("name", "");
			count = int.Parse(node.GetStringAttribute("count", "1"));
			once = node.GetBoolAttribute("once", false);
            chance = node.GetFloatAttribute("chance", 1);
			used = false;
		}

		/// <summary>
		/// Marks the entry consumed before creating the item, so a once entry drops at most one
		/// time.
		/// </summary>
		public Item GetItemForDrop()
		{
			used = true;
			return new Item(item, count);
		}

		/// <summary>
		/// Returns false only for a once entry that has already dropped; repeatable entries stay
		/// available forever.
		/// </summary>
		public bool IsAvailable()
		{
			return !used || !once;
		}
	}

	[Serializable]
	public class BaseDropSequence
	{
        [XmlArray("items")]
        [XmlArrayItem(typeof(DropSequenceItem))]
        public DropSequenceItem[] dropSequenceItems;

        [XmlAttribute("random")]
        public bool random = false;
        
        [XmlAttribute("currentIndex")]
		public int currentIndex = 0;

        [XmlAttribute("name")]
        public string name = "";

        public BaseDropSequence(XmlNode node)
		{
			XmlNodeList xmlNodeList = node.SelectNodes("item");
			List<DropSequenceItem> list = new List<DropSequenceItem>();
			foreach (XmlNode item in xmlNodeList)
			{
				list.Add(new DropSequenceItem(item));
			}

			dropSequenceItems = list.ToArray();
			random = node.GetBoolAttribute("random", false);

            name = node.GetStringAttribute("name", "");

            currentIndex = 0;
		}

		public BaseDropSequence()
		{
		}

		/// <summary>
		/// True when at least one entry is still available; an empty item array gives false, and
		/// GetItemForDrop then returns null.
		/// </summary>
		public bool HaveItems()
		{
			for (int i = 0; i < dropSequenceItems.Length; i++)
			{
				if (!dropSequenceItems[i].once || !dropSequenceItems[i].used)
				{
					return true;
				}
			}
			return false;
		}

		public Item GetItemForDrop()
		{
			if (!HaveItems()) {
				return null;
			}

			// The cursor advances before picking, so in sequential mode a fresh sequence starting
			// at 0 first tries index 1, and it wraps back to 0 after the last entry.
			currentIndex++;
			if (currentIndex >= dropSequenceItems.Length) {
                currentIndex = 0;
			} 

			// Random mode draws among available entries weighted by chance and points the cursor
			// at the drawn entry, which leaves the skip loop below nothing to do.
			if (random) {
				var items = new List<DropSequenceItem>();
				for (int i = 0; i < dropSequenceItems.Length; i++)
				{
					if (dropSequenceItems[i].IsAvailable())
					{
						items.Add(dropSequenceItems[i]);
					}
				}

				if (items.Count == 0) return null;

				var chances = new float[items.Count];
				for (int i = 0; i < items.Count; i++) {
					chances[i] = items[i].chance;
				}

				currentIndex = Array.IndexOf(dropSequenceItems, items[RandomHelper.SelectIndexByPriorities(chances)]);
			}

            // Walks forward from the cursor to the next available entry, bounded by the array
            // length; the HaveItems check above guarantees one exists. Example: with three entries
            // where index 1 is a used once entry, a cursor of 1 moves to 2.
            var iter = 0;
            while (!dropSequenceItems[currentIndex].IsAvailable() && iter < dropSequenceItems.Length) {
                currentIndex++;
                if (currentIndex >= dropSequenceItems.Length) {
                    currentIndex = 0;
                }
                iter++;
            }

            var item = dropSequenceItems[currentIndex].GetItemForDrop();

			// A name beginning with "$" redirects: "$bonus" asks the service for the next item of
			// sequence "bonus". That item may be null, while the entry here has still been marked
			// used.
			if (item != null && !string.IsNullOrEmpty(item.Name) && item.Name.StartsWith("$")) {
				item.Name = item.Name.Substring(1);

				item = GameController.Service<DropSequenceService>().GetNextItem(item.Name);
			}

            return item;
		}
	}

	[Serializable]
	public class DropSequenceService : BaseService
	{
        [XmlArray("dropSequences")]
        [XmlArrayItem(typeof(BaseDropSequence))]
        public BaseDropSequence[] dropSequences;

		/// <summary>
		/// Name index filled in OnServiceStart; being private, XmlSerializer does not write it.
		/// </summary>
		private Dictionary<string, BaseDropSequence> seqHash = new Dictionary<string, BaseDropSequence>();

        public DropSequenceService() { }

		public override void Init()
		{
			base.Init();
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = new XmlDummyResolver();
			xmlDocument.Load(PathUtils.GetPath("data/config/dropseq/dropseq.xml"));
			XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("sequence");
			dropSequences = new BaseDropSequence[xmlNodeList.Count];

			int index = 0;
			foreach (XmlNode xmlNode in xmlNodeList)
			{
				dropSequences[index] = new BaseDropSequence(xmlNode);
				index++;
			}
		}

		public override void OnServiceStart() {
			base.OnServiceStart();

			for (int i = 0; i < dropSequences.Length; i++) {
				// Dictionary.Add throws on a repeated sequence name, so names in the config must
				// be unique.
				seqHash.Add(dropSequences[i].name, dropSequences[i]);
			}
		}

        public bool HaveSequence(string sequence) {
            return seqHash.ContainsKey(sequence);
        }

		public bool HaveItems(string sequence) {
			if (!seqHash.ContainsKey(sequence)) return false;
			return seqHash[sequence].HaveItems();
		}

		public Item GetNextItem(string sequence) {
			if (!seqHash.ContainsKey(sequence)) return null;
			return seqHash[sequence].GetItemForDrop();
		}

		/// <summary>
		/// XmlSerializer writes the public fields, including every used flag and cursor, and the
		/// bytes are stored under "dropseqservice".
		/// </summary>
		public override void Serialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			var sr = new XmlSerializer(typeof(DropSequenceService));
			var memory = new MemoryStream();

			sr.Serialize(memory, this);

			dt["dropseqservice"] = memory.ToArray();

			memory.Close();
		}

		/// <summary>
		/// Rebuilds a fresh service from the bytes under "dropseqservice"; its name index starts
		/// empty and is filled only by OnServiceStart.
		/// </summary>
		public static DropSequenceService Deserialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			var sr = new XmlSerializer(typeof(DropSequenceService));
			byte[] data = dt["dropseqservice"] as byte[];
			var memory = new MemoryStream(data);
			var newService = sr.Deserialize(memory) as DropSequenceService;
			memory.Close();

			return newService;
		}
	}
}
