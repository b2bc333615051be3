/*
 * Describes one random encounter: a start-day window, a delay window, an hour window, a ground
 * group filter, and two lists of script files, one for conditions and one for actions. Each file
 * becomes a ScriptMachine. NeedToExecute gates on the scheduled day, hour, room group and
 * condition scripts, and Execute reschedules the next day and then runs every action script.
 * Instances come from the XML config constructor or from XmlSerializer via the parameterless one,
 * which leaves the machines to be rebuilt on first use.
 */
using System.Xml;
using System.Xml.Serialization;
using GoliathScriptMachine;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Services.Encounters;
using SydaVio.WorldGenerator.Containers;
using UnityEngine;

namespace SydaVio.Services.Encounters  {
	[System.Serializable]
	public class Encounter {
		[XmlAttribute("name")]
		public string name;

		[XmlAttribute("startDayMin")]
		public int startDayMin;

		[XmlAttribute("startDayMax")]
		public int startDayMax;

		[XmlAttribute("delayDayMin")]
		public int delayDayMin;

		[XmlAttribute("delayDayMax")]
		public int delayDayMax;

		[XmlAttribute("hourMin")]
		public int hourMin;

		[XmlAttribute("hourMax")]
		public int hourMax = 24;

		[XmlAttribute("groundFilter")]
		public string groundFilter;

		/// <summary>
		/// Day on which the encounter may fire next; it is first drawn from the start window, then
		/// pushed forward by the delay window on every Execute.
		/// </summary>
		[XmlAttribute("nextExecuteDay")]
		public float nextExecuteDay;

		// Conditions filenames
		[XmlArray("conditions"), XmlArrayItem(typeof(string))]
		public string[] conditions = new string[] { };

		// Action filenames
		[XmlArray("actions"), XmlArrayItem(typeof(string))]
		public string[] actions = new string[] { };

		/// <summary>
		/// These arrays match conditions and actions in order; when an array's length differs from
		/// its file list, the machines are rebuilt before use.
		/// </summary>
		private ScriptMachine[] conditionsMachines;
		private ScriptMachine[] actionsMachines;

		/// <summary>
		/// Field initializers leave both file lists empty here, so no machines are built;
		/// XmlSerializer fills the lists afterwards, and the length checks in CheckConditions and
		/// Execute detect that.
		/// </summary>
		public Encounter() {
			conditionsMachines = new ScriptMachine[conditions.Length];
			for (var i = 0; i < conditions.Length; i++) {
				conditionsMachines[i] = ScriptMachine.DeserializeLocal(conditions[i]);
				conditionsMachines[i].CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(conditions[i]));
			}

			actionsMachines = new ScriptMachine[actions.Length];
			for (var i = 0; i < actions.Length; i++) {
				actionsMachines[i] = ScriptMachine.DeserializeLocal(actions[i]);
				actionsMachines[i].CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(actions[i]));
			}
		}

		/**
		 * Load config from xml
		 */
		public Encounter(XmlNode configNode) {
			// The name attribute and the startday, delayday, hours and filter child elements must
			// be present, since each is read without a null check.
			this.name = configNode.Attributes["name"].Value;
			ParseHelper.ParseMinMaxInt(configNode["startday"].InnerText, out startDayMin, out startDayMax);
			ParseHelper.ParseMinMaxInt(configNode["delayday"].InnerText, out delayDayMin, out delayDayMax);
			ParseHelper.ParseMinMaxInt(configNode["hours"].InnerText, out hourMin, out hourMax);
			this.groundFilter = configNode["filter"].InnerText;
			
			// Conditions
			if (configNode["conditions"] != null) {
				var conditionNodes = configNode["conditions"].ChildNodes;
				conditions = new string[conditionNodes.Count];
				int i = 0;
				foreach (XmlNode conditionNode in conditionNodes) {
					conditions[i] = conditionNode.GetStringAttribute("path", "");
					i++;
				}
			}
			else {
				conditions = new string[0];
			}
			
			// Actions
			if (configNode["actions"] != null) {
				var actionNodes = configNode["actions"].ChildNodes;
				actions = new string[actionNodes.Count];
				int i = 0;
				foreach (XmlNode actionNode in actionNodes) {
					actions[i] = actionNode.GetStringAttribute("path", "");
					i++;
				}
			}
			else {
				actions = new string[0];
			}

			// Unity's integer Range excludes the maximum, so start bounds of 3 and 6 give a first
			// day of 3, 4 or 5; equal bounds give that value.
			nextExecuteDay = UnityEngine.Random.Range(startDayMin, startDayMax);

			conditionsMachines = new ScriptMachine[conditions.Length];
			for (var i = 0; i < conditions.Length; i++) {
				conditionsMachines[i] = ScriptMachine.DeserializeLocal(conditions[i]);
				conditionsMachines[i].CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(conditions[i]));
			}

			actionsMachines = new ScriptMachine[actions.Length];
			for (var i = 0; i < actions.Length; i++) {
				actionsMachines[i] = ScriptMachine.DeserializeLocal(actions[i]);
				actionsMachines[i].CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(actions[i]));
			}
		}

		/**
		 * Return name
		 */
		public string GetName() {
			return name;
		}

		/**
		 * Execute conditions
		 */
		public bool CheckConditions() {
			if (conditionsMachines.Length != conditions.Length) {
				conditionsMachines = BuildMachines(conditions);
			}
			for (var i = 0; i < conditionsMachines.Length; i++) {
				// A condition passes only when its script result is at least 1; the first failing
				// one stops the loop, and an empty list passes.
				if (conditionsMachines[i].ExecuteResult() < 1) {
					return false;
				}
			}

			return true;
		}

		/**
		 * Check ground type
		 */
		public bool CheckGround() {
			WorldRoom room = GameController.instance.worldFacade.roomDistribution.GetRoom(GameController.instance.playerEntity.transform.position);
			
			// An empty filter accepts any room, but the player must still be inside a room.
			return room != null && (room.GetGroup() == groundFilter || string.IsNullOrEmpty(groundFilter));
		}

		public bool CheckHours() {
			int hour = (int)GameController.Service<DayTimeService>().currentPhaseTime;

			// Both bounds are inclusive: with hours 6 to 18, hour 18 passes and hour 19 fails.
			return (hourMin <= hour && !(hourMax < hour));
		}

		/**
		 * Check day for execute this encounter
		 */
		public bool NeedToExecute() {
			// The checks short-circuit in this order, so condition scripts run only after day,
			// hour and ground all pass.
			return GameController.Service<DayTimeService>().currentDay >= nextExecuteDay && CheckHours() && CheckGround() && CheckConditions();
		}

		/**
		 * Execute all actions
		 */
		public void Execute() {
			// The next day is set before the actions run; delay bounds 2 and 5 on day 10 give a
			// next day of 12, 13 or 14.
			nextExecuteDay = GameController.Service<DayTimeService>().currentDay + Random.Range(delayDayMin, delayDayMax);
			if (actionsMachines.Length != actions.Length) {
				actionsMachines = BuildMachines(actions);
			}
			for (var i = 0; i < actionsMachines.Length; i++) {
				actionsMachines[i].Execute();
			}
		}

		private static ScriptMachine[] BuildMachines(string[] files) {
			var machines = new ScriptMachine[files.Length];
			for (var i = 0; i < files.Length; i++) {
				machines[i] = ScriptMachine.DeserializeLocal(files[i]);
				machines[i].CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(files[i]));
			}
			return machines;
		}
	}
}
