/*
 * Represents a story line: the quest packs listed in one XML file plus a cursor for choosing the
 * next one. The type attribute sets the mode. sequence walks the packs in file order, and random
 * shuffles them once at load and then walks them. any offers the first pack whose condition
 * passes, and anyonce does the same but skips completed packs. GetNextPack, IsStoryFinished and
 * MoveStory all branch on type, and after XML loading InitAfterDeserialize must run so each pack
 * rebuilds its scripts.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.QuestSystem
{
    [Serializable]
	public class QuestStoryLine
	{
		[XmlArray("packs")]
        [XmlArrayItem(typeof(QuestPack))] 
        public QuestPack[]  questPacks;

		[XmlAttribute("currentIndex")]
		public int currentIndex = 0;

		[XmlAttribute("limitPerPerson")]
		public int limitPerPerson = -1;

		[XmlAttribute("limitPerWorld")]
		public int limitPerWorld = -1;

		[XmlAttribute("loop")]
		public bool loop = false;

		[XmlAttribute("name")]
		public string name = "";

		[XmlAttribute("type")]
		public string type = "";

        public QuestStoryLine(string filename)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = new XmlDummyResolver();
            document.Load(filename);

            XmlNodeList packNodes = document.DocumentElement.SelectNodes("pack");
            questPacks = new QuestPack[packNodes.Count];

            int i = 0;
            foreach (XmlNode childNode in packNodes)
            {
                string packFile = childNode.GetStringAttribute("file", "");
                // A file attribute that is not an existing path is taken as a pack folder name, so
                // intro becomes data/config/qpacks/intro/pack.xml.
                if (!File.Exists(PathUtils.GetPath(packFile)))
                {
                    packFile = "data/config/qpacks/" + packFile + "/pack.xml";
                }

                QuestPack questPack = new QuestPack(PathUtils.GetPath(packFile), childNode);
                this.questPacks[i] = questPack;
                i++;
            }

            // Limits are read as floats and rounded, defaulting to -1 when absent.
            limitPerPerson = Mathf.RoundToInt(document.DocumentElement.GetFloatAttribute("limitPerPerson", -1));
            limitPerWorld = Mathf.RoundToInt(document.DocumentElement.GetFloatAttribute("limitPerWorld", -1));
            loop = document.DocumentElement.GetBoolAttribute("loop", false);
            this.name = Path.GetFileNameWithoutExtension(filename);

            type = document.DocumentElement.GetStringAttribute("type", "sequence");

            if (type == "random" || type == "any" || type == "anyonce")
                ShufflePacks();
        }

        public QuestStoryLine()
        { }

		public int GetLimitPerPerson()
		{
			return limitPerPerson;
		}

		public int GetLimitPerWorld()
		{
			return limitPerWorld;
		}

		private void ShufflePacks()
		{
			// Ordering by new GUIDs gives a random permutation.
			questPacks = questPacks.OrderBy(x => System.Guid.NewGuid()).ToArray();
		}

		public bool IsStoryFinished()
		{
			// Any other type falls through to true, so such a story counts as finished
			// immediately.
			if (type == "sequence" || type == "random")
			{
				if (currentIndex < this.questPacks.Length)
				{
					return false;
				}
			} else if (type == "any" || type == "anyonce")
			{
				// any is never finished while it has a pack; anyonce is finished once every pack
				// is completed, or when there are no packs.
				for (int i = 0; i < questPacks.Length; i++)
				{
					if (type == "anyonce" && questPacks[i].isCompleted)
						continue;
					return false;
				}
			}
			return true;
		}

		public QuestPack GetNextPack()
		{
			if (type == "sequence" || type == "random")
			{
				if (currentIndex < this.questPacks.Length)
				{
					QuestPack pack = this.questPacks[currentIndex];
					// In sequence modes, a failing condition returns null without advancing, so
					// the same pack is tried again next time.
					if (pack.CheckCondition())
					{
						return pack;
				    }
				}
			}
			else if (type == "any" || type == "anyonce")
			{
				for (int i = 0; i < questPacks.Length; i++)
				{
					if (!questPacks[i].CheckCondition())
						continue;
					
					if (type == "anyonce" && questPacks[i].isCompleted)
						continue;
					
					return questPacks[i];
				}
			}
			return null;
		}

		public void MoveStory()
		{
			currentIndex++;
			// With loop, the index wraps only when it equals the pack count: with 3 packs it runs
			// 0, 1, 2 and then back to 0.
			if (loop && currentIndex == questPacks.Length)
			{
				currentIndex = 0;
			}
			// The any modes always restart at 0 and reshuffle, which changes which passing pack
			// GetNextPack finds first.
			if (type == "any" || type == "anyonce")
			{
				this.currentIndex = 0;
				ShufflePacks();
			}
		}

		public QuestPack GetPackById(string p)
		{
			for (int i = 0; i < questPacks.Length; i++)
			{
				if (this.questPacks[i].id == p)
				{
					return this.questPacks[i];
				}
			}
			return null;
		}

		internal void InitAfterDeserialize()
		{
			foreach (QuestPack pack in questPacks)
				pack.InitAfterDeserialize();
		}
	}
}
