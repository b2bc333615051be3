/*
 * Tracks character task progress as a tree loaded from XML: sets hold subsets, subsets hold parts,
 * and parts hold counters that each watch one achievement event. A counter measures progress as
 * the AchievementService total for its event minus a baseline taken when its subset is unlocked.
 * UpdateCurrentCounters runs on every "A_UPD" event; it marks counters complete, unlocks a part
 * once all its counters finish, and marks a subset fully opened once all its parts are unlocked.
 * Finishing a subset calls OnCompleteSubSet, which unlocks the follow-up subsets named in the
 * unlock-sequence XML and sets their baselines. The tree is saved and restored as XML bytes in the
 * save Hashtable.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Achievements;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
namespace SydaVio.Services
{
	/// <summary>
	/// A part stays locked, since isLocked defaults to true, until every counter in tasks reports
	/// isCompleted. UpdateCurrentCounters only examines parts that are still locked.
	/// </summary>
	[XmlTypeAttribute(TypeName="part"), Serializable()]
	public class CharacterTaskPart
	{
		[XmlArrayItemAttribute(typeof(CharacterTaskCounter)), XmlArrayAttribute("counters")]
		public CharacterTaskCounter[] tasks;

		[XmlAttributeAttribute]
		public string name;

		[XmlAttributeAttribute]
		public bool isLocked = true;

		public CharacterTaskPart()
		{
		}

		public CharacterTaskPart(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Takes a fresh baseline for every counter of the part. It is called when the owning
		/// subset is unlocked, so progress is measured from that moment unless a counter has
		/// countFromZero.
		/// </summary>
		internal void InitCounters()
		{
			CharacterTaskCounter[] array = tasks;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskCounter characterTaskCounter = array[i];
				characterTaskCounter.InitCounter();
			}
		}
	}

	/// <summary>
	/// One goal of a part: reach count occurrences of the achievement event named by ev, measured
	/// from startCount. startCount and isCompleted are XML attributes, so progress survives a save
	/// and load.
	/// </summary>
	[XmlTypeAttribute(TypeName="counter"), Serializable()]
	public class CharacterTaskCounter
	{
		[XmlAttributeAttribute]
		public string name;

		[XmlAttributeAttribute(AttributeName="event")]
		public string ev;

		[XmlAttributeAttribute]
		public int count;

		[XmlAttributeAttribute]
		public int startCount = 0;

		[XmlAttributeAttribute]
		public bool isCompleted = false;

		[XmlAttributeAttribute]
		public bool countFromZero = false;

		public CharacterTaskCounter()
		{
		}

		public CharacterTaskCounter(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Builds the display text from the translated string for name. "{0}" becomes progress
		/// capped at count, "{1}" the target from GetCount, and "{T}" the timer length from
		/// GetTimerSeconds. For example, with count 10 and 12 events since the baseline, "{0}/{1}"
		/// for a non-timer event reads "10/10".
		/// </summary>
		internal string GetDescription()
		{
			string @string = TranslationsDataBase.GetString(name, true);
			int completedCount = this.GetCompletedCount();
			@string = @string.Replace("{0}", ((completedCount <= this.count) ? completedCount.ToString() : this.count.ToString()));
			@string = @string.Replace("{1}", this.GetCount().ToString());
			@string = @string.Replace("{T}", this.GetTimerSeconds().ToString());
			return @string;
		}

		/// <summary>
		/// For events the AchievementService treats as timers, the target comes from the service
		/// instead of the count field. If the service is not registered, count is used.
		/// </summary>
		public int GetCount()
		{
			AchievementService achievementService = GameController.Service<AchievementService>();
			if (achievementService != null && achievementService.IsTimer(this.ev))
			{
				return achievementService.GetTimerCount(this.ev);
			}
			return this.count;
		}

		/// <summary>
		/// Returns 0 for non-timer events or when the service is absent, so "{T}" then renders as
		/// "0".
		/// </summary>
		public int GetTimerSeconds()
		{
			AchievementService achievementService = GameController.Service<AchievementService>();
			if (achievementService != null && achievementService.IsTimer(this.ev))
			{
				return achievementService.GetTimerSeconds(this.ev);
			}
			return 0;
		}


		/// <summary>
		/// With countFromZero the baseline is 0, so events counted before the unlock also count
		/// toward the goal. Otherwise the current event total becomes the baseline and only later
		/// events count.
		/// </summary>
		internal void InitCounter()
		{
			if (this.countFromZero)
			{
				this.startCount = 0;
			}
			else
			{
				this.startCount = GameController.Service<AchievementService>().GetCount(this.ev);
			}
		}

		/// <summary>
		/// Progress is the current event total minus startCount; for example, a baseline of 5 and a
		/// total of 12 give 7. If the total has dropped below the baseline, the baseline moves down
		/// to the current total and 0 is returned, so progress restarts from there instead of going
		/// negative.
		/// </summary>
		internal int GetCompletedCount()
		{
			int num = GameController.Service<AchievementService>().GetCount(this.ev) - this.startCount;
			if (num < 0)
			{
				this.startCount = GameController.Service<AchievementService>().GetCount(this.ev);
				return 0;
			}
			return num;
		}

		/// <summary>
		/// Compares against the count field, not GetCount, so timer targets supplied by the service
		/// do not change when a counter completes.
		/// </summary>
		internal bool IsCounterCompleted()
		{
			return this.GetCompletedCount() >= this.count;
		}
	}

	[Serializable()]
	public class CharacterTaskService : BaseService
	{
		/// <summary>
		/// The whole task tree. It is filled by XmlSerializer from charactertasks.xml in Construct,
		/// or from saved bytes in Deserialize.
		/// </summary>
		[XmlArrayAttribute("sets"), XmlArrayItemAttribute(typeof(CharacterTaskSet))]
		public CharacterTaskSet[] sets;

		/// <summary>
		/// Parsed from unlocksequence.xml. As a private field it is not written by XmlSerializer,
		/// so the constructor reloads it each time; XmlSerializer also runs that constructor when
		/// deserializing.
		/// </summary>
		[NonSerialized()]
		private XmlNodeList unlockList;

		/// <summary>
		/// Raised with the set and the subset as arguments when a subset is unlocked.
		/// </summary>
		public const string EVENT_SUBTYPE_UNLOCKED = "EVENT_SUBTYPE_UNLOCKED";

		/// <summary>
		/// Raised with set, subset and part once every counter of the part is complete.
		/// </summary>
		public const string EVENT_PART_UNLOCKED = "EVENT_PART_UNLOCKED";

		/// <summary>
		/// Raised with no arguments each time a single counter completes.
		/// </summary>
		public const string EVENT_PART_PROGRESS = "EVENT_PART_PROGRESS";

		/// <summary>
		/// Each top-level "unlock" element maps a source subset name, in its "source" attribute, to
		/// child elements naming the subsets it unlocks.
		/// </summary>
		public CharacterTaskService()
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = new XmlDummyResolver();
			xmlDocument.Load(PathUtils.GetPath("data/config/charactertasks/unlocksequence.xml"));
			this.unlockList = xmlDocument.DocumentElement.SelectNodes("unlock");
		}

		/// <summary>
		/// Returns the name of the first subset whose index field equals idx in any set named set,
		/// or null when none matches.
		/// </summary>
		public string GetSubsetByIndex(string set, int idx)
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == set)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.index == idx)
						{
							return characterTaskSubSet.name;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search, but by subset name instead of index; returns null when no set or subset
		/// matches.
		/// </summary>
		public CharacterTaskSubSet GetSubSetByName(string setName, string subSetName)
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == setName)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.name == subSetName)
						{
							return characterTaskSubSet;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Opens the starting subsets of a set. The subset at index 0 is unlocked and announced
		/// with EVENT_SUBTYPE_UNLOCKED; the subset at index 1 is unlocked and gets fresh counter
		/// baselines without an event. No counter check runs here.
		/// </summary>
		public void CompleteBaseSubSet(string set)
		{
			string subsetByIndex = this.GetSubsetByIndex(set, 0);
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == set)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.name == subsetByIndex)
						{
							characterTaskSubSet.isLocked = false;
							GlobalEvents.Execute("EVENT_SUBTYPE_UNLOCKED", new object[]
							{
								characterTaskSet,
								characterTaskSubSet
							});
						}
					}
				}
			}
			subsetByIndex = this.GetSubsetByIndex(set, 1);
			CharacterTaskSet[] array3 = this.sets;
			for (int k = 0; k < array3.Length; k++)
			{
				CharacterTaskSet characterTaskSet2 = array3[k];
				if (characterTaskSet2.name == set)
				{
					CharacterTaskSubSet[] array4 = characterTaskSet2.subSets;
					for (int l = 0; l < array4.Length; l++)
					{
						CharacterTaskSubSet characterTaskSubSet2 = array4[l];
						if (characterTaskSubSet2.name == subsetByIndex)
						{
							characterTaskSubSet2.isLocked = false;
							CharacterTaskPart[] parts = characterTaskSubSet2.parts;
							for (int m = 0; m < parts.Length; m++)
							{
								CharacterTaskPart characterTaskPart = parts[m];
								characterTaskPart.InitCounters();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Called after subset subSet of set becomes fully opened. For every unlock entry whose
		/// "source" equals subSet, each child's "name" attribute is looked up among the subsets of
		/// the same set, and matches are unlocked, announced and given new counter baselines. Names
		/// that match nothing are skipped.
		/// </summary>
		public void OnCompleteSubSet(string set, string subSet)
		{
			foreach (XmlNode xmlNode in this.unlockList)
			{
				if (xmlNode.GetStringAttribute("source", "") == subSet)
				{
					foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
					{
						string stringAttribute = xmlNode2.GetStringAttribute("name", "");
						CharacterTaskSet[] array = this.sets;
						for (int i = 0; i < array.Length; i++)
						{
							CharacterTaskSet characterTaskSet = array[i];
							if (characterTaskSet.name == set)
							{
								CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
								for (int j = 0; j < array2.Length; j++)
								{
									CharacterTaskSubSet characterTaskSubSet = array2[j];
									if (characterTaskSubSet.name == stringAttribute)
									{
										characterTaskSubSet.isLocked = false;
										GlobalEvents.Execute("EVENT_SUBTYPE_UNLOCKED", new object[]
										{
											characterTaskSet,
											characterTaskSubSet
										});
										CharacterTaskPart[] parts = characterTaskSubSet.parts;
										for (int m = 0; m < parts.Length; m++)
										{
											CharacterTaskPart characterTaskPart = parts[m];
											characterTaskPart.InitCounters();
										}
									}
								}
							}
						}
					}
				}
			}
			// Re-checks counters at once, so goals already met under the new baselines, such as
			// countFromZero counters, complete without waiting for the next "A_UPD".
			this.UpdateCurrentCounters();
		}

		/// <summary>
		/// Creates the service from the default task file. Deserializing runs the parameterless
		/// constructor, which also loads the unlock sequence.
		/// </summary>
		public static CharacterTaskService Construct()
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CharacterTaskService));
			TextReader textReader = new StreamReader(PathUtils.GetPath("data/config/charactertasks/charactertasks.xml"));
			CharacterTaskService result = xmlSerializer.Deserialize(textReader) as CharacterTaskService;
			textReader.Close();
			return result;
		}

		/// <summary>
		/// Every "A_UPD" event triggers a full counter check.
		/// </summary>
		public override void OnServiceStart()
		{
			base.OnServiceStart();
			GlobalEvents.AttachToEvent("A_UPD", delegate(string name, object[] objects)
			{
				this.UpdateCurrentCounters();
			});
		}

		/// <summary>
		/// Walks only unlocked subsets that are not yet fully opened, and within them only locked
		/// parts and incomplete counters, so finished goals are not evaluated again.
		/// </summary>
		public void UpdateCurrentCounters()
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				CharacterTaskSubSet[] subSets = characterTaskSet.subSets;
				for (int j = 0; j < subSets.Length; j++)
				{
					CharacterTaskSubSet characterTaskSubSet = subSets[j];
					if (!characterTaskSubSet.isLocked)
					{
						if (!characterTaskSubSet.isFullyOpened)
						{
							CharacterTaskPart[] parts = characterTaskSubSet.parts;
							for (int k = 0; k < parts.Length; k++)
							{
								CharacterTaskPart characterTaskPart = parts[k];
								if (characterTaskPart.isLocked)
								{
									CharacterTaskCounter[] tasks = characterTaskPart.tasks;
									for (int l = 0; l < tasks.Length; l++)
									{
										CharacterTaskCounter characterTaskCounter = tasks[l];
										if (!characterTaskCounter.isCompleted)
										{
											if (characterTaskCounter.IsCounterCompleted())
											{
												characterTaskCounter.isCompleted = true;
												GlobalEvents.Execute("EVENT_PART_PROGRESS", new object[0]);
												// The part unlocks only when every one of its
												// counters is complete, not just the one that just
												// finished.
												bool flag = true;
												CharacterTaskCounter[] tasks2 = characterTaskPart.tasks;
												for (int m = 0; m < tasks2.Length; m++)
												{
													CharacterTaskCounter characterTaskCounter2 = tasks2[m];
													if (!characterTaskCounter2.isCompleted)
													{
														flag = false;
														break;
													}
												}
												if (flag)
												{
													characterTaskPart.isLocked = false;
													GlobalEvents.Execute("EVENT_PART_UNLOCKED", new object[]
													{
														characterTaskSet,
														characterTaskSubSet,
														characterTaskPart
													});
												}
												// Checked after each completed counter; the subset
												// counts as fully opened once no part in it is
												// locked.
												bool flag2 = true;
												CharacterTaskPart[] parts2 = characterTaskSubSet.parts;
												for (int n = 0; n < parts2.Length; n++)
												{
													CharacterTaskPart characterTaskPart2 = parts2[n];
													if (characterTaskPart2.isLocked)
													{
														flag2 = false;
														break;
													}
												}
												if (flag2)
												{
													// isFullyOpened is already set when OnCompleteSubSet
													// runs its nested UpdateCurrentCounters, so that
													// nested pass skips this subset.
													characterTaskSubSet.isFullyOpened = true;
													GameController.Service<AchievementService>().ProcessEvent("GOLIATH_UNLOCKED", new object[0]);
													this.OnCompleteSubSet(characterTaskSet.name, characterTaskSubSet.name);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores the whole tree, including each counter's startCount and isCompleted, as XML bytes
		/// under "charactertasks". Deserialize reads the same key.
		/// </summary>
		public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CharacterTaskService));
			MemoryStream memoryStream = new MemoryStream();
			xmlSerializer.Serialize(memoryStream, this);
			data["charactertasks"] = memoryStream.ToArray();
			memoryStream.Close();
		}

		/// <summary>
		/// If data holds no byte array under "charactertasks", buffer is null and the MemoryStream
		/// constructor throws.
		/// </summary>
		public static CharacterTaskService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CharacterTaskService));
			byte[] buffer = data["charactertasks"] as byte[];
			MemoryStream memoryStream = new MemoryStream(buffer);
			CharacterTaskService result = xmlSerializer.Deserialize(memoryStream) as CharacterTaskService;
			memoryStream.Close();
			return result;
		}

		/// <summary>
		/// Returns the parts of the first matching subset, or an empty array rather than null when
		/// nothing matches, so callers can iterate directly.
		/// </summary>
		internal CharacterTaskPart[] GetParts(string setName, string subSetName)
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == setName)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.name == subSetName)
						{
							return characterTaskSubSet.parts;
						}
					}
				}
			}
			return new CharacterTaskPart[0];
		}

		/// <summary>
		/// An unknown set or subset reports true, so it is treated as completed.
		/// </summary>
		internal bool IsFullyCompleted(string setName, string subSetName)
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == setName)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.name == subSetName)
						{
							return characterTaskSubSet.isFullyOpened;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// An unknown set or subset reports locked.
		/// </summary>
		internal bool IsLocked(string setName, string subSetName)
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == setName)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.name == subSetName)
						{
							return characterTaskSubSet.isLocked;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// A part reads as locked when its subset is locked, when the part is not found, or when
		/// the set or subset is unknown.
		/// </summary>
		internal bool IsLockedPart(string setName, string subSetName, string partName)
		{
			CharacterTaskSet[] array = this.sets;
			for (int i = 0; i < array.Length; i++)
			{
				CharacterTaskSet characterTaskSet = array[i];
				if (characterTaskSet.name == setName)
				{
					CharacterTaskSubSet[] array2 = characterTaskSet.subSets;
					for (int j = 0; j < array2.Length; j++)
					{
						CharacterTaskSubSet characterTaskSubSet = array2[j];
						if (characterTaskSubSet.name == subSetName)
						{
							if (characterTaskSubSet.isLocked)
							{
								return true;
							}
							CharacterTaskPart[] parts = characterTaskSubSet.parts;
							for (int k = 0; k < parts.Length; k++)
							{
								CharacterTaskPart characterTaskPart = parts[k];
								if (characterTaskPart.name == partName)
								{
									return characterTaskPart.isLocked;
								}
							}
						}
					}
				}
			}
			return true;
		}
	}
}
