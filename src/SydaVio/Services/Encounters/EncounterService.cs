/*
 * Runs the encounter list. Init loads every encounter element from the encounters config, and
 * Update starts a scan coroutine every updateStep seconds. The scan picks one ready encounter at
 * random and executes it. State is saved and restored as XML through XmlSerializer, and a console
 * panel lets any encounter be fired by hand.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using UnityEngine;

namespace SydaVio.Services.Encounters  {
	[System.Serializable]
	public class EncounterService : BaseService {
		[XmlArray("encounters"), XmlArrayItem(typeof(Encounter))]
		public Encounter[] encounters;

		[XmlAttribute("updateStep")]
		public float updateStep = 5f;

		[XmlAttribute("_latestUpdateTime")]
		public float _latestUpdateTime;

		/// <summary>
		/// Clock time, in seconds, of the last encounter run by the scan.
		/// </summary>
		[XmlAttribute("previouslyExecute")]
		public double previouslyExecute;

		[XmlIgnore]
		public Coroutine updateCoroutine;

		/// <summary>
		/// Set while ProcessUpdate runs so that Update does not start a second scan.
		/// </summary>
		[XmlAttribute("inCoroutine")]
		public bool _inCoroutine;

		private bool isServiceStarted;

		private Vector2 ScrollItemList;

		public EncounterService() {
			SydaVio.Main.Helpers.MegaConsole.AddFunc("Encounters Service", MegaConsole, null);
		}

		/**
		 * Loading config
		 */
		public override void Init() {
			var config = new XmlDocument();
			config.XmlResolver = new XmlDummyResolver();
			config.Load(PathUtils.GetPath("data/config/encounters.xml"));
			XmlNodeList encounterNodes = config.DocumentElement.SelectNodes("encounter");
			encounters = new Encounter[encounterNodes.Count];
			int i = 0;
			foreach (XmlNode encounterNode in encounterNodes) {
				encounters[i] = new Encounter(encounterNode);
				i++;
			}
		}

		public int MegaConsole() {
			GUILayout.BeginVertical(GUILayout.Width(300));
			ScrollItemList = GUILayout.BeginScrollView(ScrollItemList, GUILayout.Width(300));
			for (var i = 0; i < encounters.Length; i++) {
				if (GUILayout.Button(encounters[i].GetName())) {
					// Fires the encounter directly without its checks; Execute still reschedules
					// its next day.
					encounters[i].Execute();
				}
			}

			GUILayout.EndScrollView();
			GUILayout.EndVertical();

			return 0;
		}
		
		public override void OnServiceStart() {
			isServiceStarted = true;
		}

		public override bool NeedUpdate() {
			return true;
		}
		
		public override void Update() {
			// isServiceStarted is not serialized, so nothing runs until OnServiceStart is called.
			if (isServiceStarted) {
				// The timer keeps growing while a scan runs, so once updateStep has passed, the
				// next scan starts on the first frame after the current one ends.
				_latestUpdateTime += Time.deltaTime;
				
				// Interval before update service
				if (_latestUpdateTime > updateStep) {
					if (!_inCoroutine) {
						_latestUpdateTime = 0;
						updateCoroutine = GameController.instance.StartCoroutine(ProcessUpdate());
					}
				}
			}
		}

		public IEnumerator ProcessUpdate() {
			// Service working in the separated coroutine
			_inCoroutine = true;
			List<Encounter> readyToExecute = new List<Encounter>();
			for (int i = 0; i < encounters.Length; i++) {
				if(encounters[i].NeedToExecute()) {
					readyToExecute.Add(encounters[i]);
				}

				// Yields after each encounter so the checks, including condition scripts, are
				// spread at one per frame.
				yield return null;
			}

			if (readyToExecute.Count > 0) {
				// Range with integers excludes the maximum, so the index always falls inside the
				// list.
				Encounter enc = readyToExecute[Random.Range(0, readyToExecute.Count)];
				enc.Execute();
				previouslyExecute = TimeHelper.FullClockTimeSeconds();
			}

			_inCoroutine = false;
		}
		
		public override void Serialize(string directory, Hashtable dt, Hashtable dtWorld) {
			// The whole service, encounters included, is written as XML bytes under the
			// encounterservice key.
			XmlSerializer ser = new XmlSerializer(typeof(EncounterService));
			MemoryStream ms = new MemoryStream();
			ser.Serialize(ms, this);

			dt["encounterservice"] = ms.ToArray();

			ms.Close();
		}

		public static EncounterService Deserialize(string directory, Hashtable dt, Hashtable dtWorld) {
			XmlSerializer ser = new XmlSerializer(typeof(EncounterService));
			byte[] data = dt["encounterservice"] as byte[];
			MemoryStream ms = new MemoryStream(data);
			EncounterService returnObject = ser.Deserialize(ms) as EncounterService;
			ms.Close();

			return returnObject;
		}
	}
}
