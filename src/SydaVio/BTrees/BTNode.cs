/*
 * Base behaviour-tree node that holds the status, parent link, children and per-node settings for
 * every composite and leaf. Each tick, Visit sets the status and Save copies it into lastStatus.
 * Process then resets every subtree that is not running, so it starts fresh on the next tick.
 * Settings come from "data" XML elements and are looked up from this node up through its parents,
 * then in the entity config.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SydaVio;
using SydaVio.Components.Weapons;
using SydaVio.Entities;
using SydaVio.Entities.Player;
using SydaVio.AI;
using SydaVio.Services;
using SydaVio.DamageSystem;
using SydaVio.Core;
using System.Xml;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.DamageSystem.Effects;
using SydaVio.Components.Character;

namespace SydaVio.BTrees
{
	public class BTNode
	{
		public BTStatus status;
		public BTNode parent;
		/// <summary>
		/// Free-form per-node store. CheckReload expects "reloadTime" and "reloadTimeout" as boxed
		/// floats, since the (float) unboxing throws for any other boxed type.
		/// </summary>
		public Hashtable storage = new Hashtable();

		protected BTNode[] childNodes;
		protected GameEntity entity;

		protected BTStatus lastStatus;
		/// <summary>
		/// IsSleeping is true while fewer than lockTime real seconds have passed since lockStart.
		/// Both start at 0, so a new node is awake.
		/// </summary>
		protected float lockStart;
		protected float lockTime;
		internal XmlNode xmlNode;
		internal StringHashtableAccessor nodeConfig;
		public bool isCurrentNode;

		public BTNode(GameEntity entity, BTNode[] childNodes = null)
		{
			this.childNodes = childNodes;
			this.entity = entity;
			this.status = BTStatus.NODE_READY;
			this.lastStatus = BTStatus.NODE_READY;
			this.parent = null;

			// The GetConfig* lookups climb these parent links, so children must be wired here.
			SetParentToChilds ();

			this.lockStart = 0;
			this.lockTime = 0;

			this.isCurrentNode = false;
			this.nodeConfig = new StringHashtableAccessor(null);
		}

		public void SetParentToChilds()
		{
			if (childNodes != null) {
				foreach (BTNode child in childNodes) {
					child.parent = this;
				}
			}
		}

		public virtual void Visit()
		{
			this.status = BTStatus.NODE_FAILURE;
			
		}
		
		public virtual void Stop()
		{

		}

		public virtual void Save()
		{
			// Taken after a tick's Visit and before Process puts finished nodes back to ready.
			this.lastStatus = this.status;
			if(childNodes != null)
			foreach(BTNode node in childNodes) {
				node.Save();
			}
		}

		public virtual bool RequestInterrupt()
		{
			return false;
		}

		public virtual bool CanInterrupt()
		{
			// A node can be interrupted unless a child marked current refuses. A node without
			// children always allows it.
			if (childNodes != null && childNodes.Length > 0) {
				for (int i = 0; i < childNodes.Length; i++) {
					if (!childNodes[i].CanInterrupt() && childNodes[i].isCurrentNode) {
						return false;
					}
				}
			} else {
				return true;
			}

			return true;
		}

		public virtual void Process()
		{
			// A finished node is reset with its whole subtree so it reruns next tick. A running
			// node keeps its state and passes Process down.
			if (this.status != BTStatus.NODE_RUNNING) {
				Reset ();
			} else if(childNodes != null) {
				foreach(BTNode node in childNodes) {
					node.Process();
				}
			}
		}

		public virtual void Reset()
		{
			isCurrentNode = false;

			// A node that is already ready is skipped along with its subtree. Only a running node
			// is stopped first.
			if (this.status != BTStatus.NODE_READY) {
				if (this.status == BTStatus.NODE_RUNNING)
					Stop();
				this.status = BTStatus.NODE_READY;
				if(childNodes != null)
				foreach (BTNode node in childNodes) {
					node.Reset();
				}
			}
		}

		public void Sleep(float seconds)
		{
			this.lockStart = Time.realtimeSinceStartup;
			this.lockTime = seconds;
		}

		public bool IsSleeping()
		{
			return Time.realtimeSinceStartup - this.lockStart < this.lockTime;
		}

		public virtual void OnEvent(object data)
		{		
			if(childNodes != null)
			foreach(BTNode node in childNodes) {
				if(node.status == BTStatus.NODE_RUNNING) {
					node.OnEvent(data);
				}
			}
		}

		public BTNode[] GetNodes()
		{
			return childNodes;
		}

		public virtual void SetXML(XmlNode node)
		{
			this.xmlNode = node;

			Hashtable nodeConfig = new Hashtable();
			XmlNodeList configList = node.SelectNodes("data");
			foreach(XmlNode cfgNode in configList) {
				string key = cfgNode.GetStringAttribute("name");

				// A repeated name turns the value into a List<string>. Two <data name="t">
				// elements holding a and b give ["a","b"], and a third is appended.
				if(nodeConfig.ContainsKey(key)) {
					if(nodeConfig[key] is string) {
						string val = nodeConfig[key] as string;
						nodeConfig[key] = new List<string>();
						(nodeConfig[key] as List<string>).Add(val);
					}
					(nodeConfig[key] as List<string>).Add(cfgNode.InnerText);
				}
				else{
					nodeConfig.Add(cfgNode.GetStringAttribute("name"), cfgNode.InnerText);
				}
			}

			this.nodeConfig.SetHashtable(nodeConfig);
		}

		public string GetConfigString(string key, string defaultValue=null)
		{
			// The nearest node that defines the key wins. For example, a child without "speed"
			// uses its parent's value, and the entity config is the last resort.
			BTNode node = this;
			while (node != null) {
				if(node.nodeConfig.Has(key)){
					return node.nodeConfig.GetString(key, defaultValue);
				}
				node = node.parent;
			}

			return entity.config.GetString (key, defaultValue);
		}

		public string[] GetConfigStringArray(string key)
		{
			BTNode node = this;
			while (node != null) {
				if(node.nodeConfig.Has(key)){
					return node.nodeConfig.GetStringArray(key);
				}
				node = node.parent;
			}
			
			return entity.config.GetStringArray (key);
		}

		public float[] GetConfigFloatArray(string key)
		{
			BTNode node = this;
			while (node != null) {
				if(node.nodeConfig.Has(key)){
					return node.nodeConfig.GetFloatArray(key);
				}
				node = node.parent;
			}
			
			return entity.config.GetFloatArray (key);
		}
		
		public int[] GetConfigIntArray(string key)
		{
			BTNode node = this;
			while (node != null) {
				if(node.nodeConfig.Has(key)){
					return node.nodeConfig.GetIntArray(key);
				}
				node = node.parent;
			}
			
			return entity.config.GetIntArray (key);
		}


		public float GetConfigFloat(string key, float defaultValue=0.0f)
		{
			// The default is turned into invariant text, so a missing key returns it unchanged.
			// Text that is not a number makes float.Parse throw.
			string valStr = GetConfigString (key, defaultValue.ToString (System.Globalization.CultureInfo.InvariantCulture));
			float val = float.Parse (valStr, System.Globalization.CultureInfo.InvariantCulture);
			return val;
		}

		public int GetConfigInt(string key, int defaultValue=0)
		{
			// Int and bool use the current culture. bool.Parse accepts "true" or "True" and throws
			// on other text.
			string valStr = GetConfigString (key, defaultValue.ToString ());
			int val = int.Parse (valStr);
			return val;
		}

		public bool GetConfigBool(string key, bool defaultValue=false)
		{
			string valStr = GetConfigString (key, defaultValue.ToString ());
			bool val = bool.Parse (valStr);
			return val;
		}

		public bool CheckReload()
		{
			if (storage ["reloadTime"] == null || storage ["reloadTimeout"] == null) {
				return true;
			}

			// This compares game time, not the real time Sleep uses. With reloadTime 10 and
			// timeout 2, the reload is ready once gameTime passes 12.
			return GameController.instance.gameTime - (float)storage ["reloadTime"] > (float)storage ["reloadTimeout"];
		}
	}
}
