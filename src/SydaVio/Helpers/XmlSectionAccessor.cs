/*
 * Wraps one configuration section node and reads typed values from its child elements, each named
 * by key and holding its value in a "val" attribute. Every getter caches its result per key and
 * type, including the default used when the element is missing, so later calls with a different
 * default get the first value. Include merges in children of another section during include
 * resolution; values already cached are not refreshed by it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SydaVio;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Helpers
{
	public class XmlSectionAccessor
	{
		private XmlNode mXmlNode;
		public string sectionName;

		/// <summary>
		/// One cache per getter type, so the same key can be cached separately as a float and as a
		/// string.
		/// </summary>
		private Dictionary<string, float> _floatCache = new Dictionary<string, float>();
		private Dictionary<string, int> _intCache = new Dictionary<string, int>();
		private Dictionary<string, string> _stringCache = new Dictionary<string, string>();
		private Dictionary<string, bool> _boolCache = new Dictionary<string, bool>();
		private Dictionary<string, float[]> _floatArrayCache = new Dictionary<string, float[]>();
		private Dictionary<string, int[]> _intArrayCache = new Dictionary<string, int[]>();
		private Dictionary<string, string[]> _stringArrayCache = new Dictionary<string, string[]>();
		private Dictionary<string, bool[]> _boolArrayCache = new Dictionary<string, bool[]>();

		public XmlSectionAccessor(XmlNode node, string name)
		{
			this.mXmlNode = node;
			this.sectionName = name;
		}

		internal string GetAttribute(string key)
		{
			// Attributes are read from the section element itself, with an empty-string default.
			return mXmlNode.GetStringAttribute(key, "");
		}

		internal XmlNode GetNode()
		{
			return this.mXmlNode;
		}

		/// <summary>
		/// Only children whose element name is absent here are cloned in, so the section's own
		/// values win over included ones; the result tells whether anything was added.
		/// </summary>
		public bool Include(XmlNode anotherNode, bool debug = false)
		{
			bool retVal = false;
			foreach (XmlNode node in anotherNode.ChildNodes)
				if (mXmlNode[node.Name] == null)
				{
					if(!retVal && debug)
						Debug.Log("INCLUDE ATTEMPT BY: "+node.Name + " - " + node.ToString() + " - " + node.InnerText);
					retVal = true;
					mXmlNode.AppendChild(node.Clone());
				}
			return retVal;
		}

		public float GetFloat(string key, float defaultValue = 0)
		{	
			if (_floatCache.ContainsKey(key))
				return _floatCache[key];
			var retVal = defaultValue;
			// The key is used as an XPath relative to the section node, so a plain name finds the
			// first child element of that name.
			var res = mXmlNode.SelectSingleNode(key);
			if (res != null && res.Attributes["val"] != null)
			{
				// Floats are parsed with the invariant culture, so "1.5" reads the same on every
				// system; a malformed value throws FormatException and nothing is cached.
				retVal = float.Parse(res.Attributes["val"].InnerText, CultureInfo.InvariantCulture);
			}
			_floatCache.Add(key, retVal);
			return retVal;
		}

		public int GetInt(string key,  int defaultValue = 0)
		{
			if (_intCache.ContainsKey(key))
				return _intCache[key];
			var retVal = defaultValue;
			var res = mXmlNode.SelectSingleNode(key);
			if (res != null && res.Attributes["val"] != null)
			{
				// int.Parse here uses the current culture, unlike the float getters.
				retVal = int.Parse(res.Attributes["val"].InnerText);
			}
			_intCache.Add(key, retVal);
			return retVal;
		}

		public string GetString(string key, string defaultValue = "")
		{
			if (_stringCache.ContainsKey(key))
				return _stringCache[key];
			var retVal = defaultValue;
			var res = mXmlNode.SelectSingleNode(key);
			if (res != null && res.Attributes["val"] != null)
			{
				retVal = res.Attributes["val"].InnerText;
			}
			_stringCache.Add(key, retVal);
			return retVal;
		}

		public bool GetBool(string key, bool defaultValue = false)
		{
			if (_boolCache.ContainsKey(key))
				return _boolCache[key];
			var retVal = defaultValue;
			var res = mXmlNode.SelectSingleNode(key);
			if (res != null && res.Attributes["val"] != null)
			{
				// bool.Parse accepts "true" or "false" in any letter case.
				retVal = bool.Parse(res.Attributes["val"].InnerText);
			}
			_boolCache.Add(key, retVal);
			return retVal;
		}

		public string[] GetStringArray(string key)
		{
			if (_stringArrayCache.ContainsKey(key))
				return _stringArrayCache[key];
			// A missing element caches and returns an empty array; every child of a present
			// element must carry a val attribute.
			var retVal = new string[0];
			var node = mXmlNode.SelectSingleNode(key);
			if (node != null)
			{
				var nodes = node.ChildNodes;
				retVal = new string[nodes.Count];
				for(int i=0; i < nodes.Count; i++)
				{
					retVal[i] = nodes[i].Attributes["val"].InnerText;
				}
			}
			// The cached array itself is returned, so a caller that changes its items changes what
			// later calls return.
			_stringArrayCache.Add(key, retVal);
			return retVal;
		}

		public float[] GetFloatArray(string key)
		{
			if (_floatArrayCache.ContainsKey(key))
				return _floatArrayCache[key];
			var retVal = new float[0];
			var node = mXmlNode.SelectSingleNode(key);
			if (node != null)
			{
				var nodes = node.ChildNodes;
				retVal = new float[nodes.Count];
				for(int i=0; i < nodes.Count; i++)
				{
					// Array floats use the invariant culture, as GetFloat does.
					retVal[i] = float.Parse(nodes[i].Attributes["val"].InnerText, CultureInfo.InvariantCulture);
				}
			}
			_floatArrayCache.Add(key, retVal);
			return retVal;
		}

		public int[] GetIntArray(string key)
		{
			if (_intArrayCache.ContainsKey(key))
				return _intArrayCache[key];
			var retVal = new int[0];
			var node = mXmlNode.SelectSingleNode(key);
			if (node != null)
			{
				var nodes = node.ChildNodes;
				retVal = new int[nodes.Count];
				for(int i=0; i < nodes.Count; i++)
				{
					retVal[i] = int.Parse(nodes[i].Attributes["val"].InnerText);
				}
			}
			_intArrayCache.Add(key, retVal);
			return retVal;
		}
	}
}
