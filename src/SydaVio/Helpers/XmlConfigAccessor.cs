/*
 * Loads an XML configuration file into named sections, one per top-level "section" element keyed
 * by its name attribute, then resolves includes. A section whose include attribute names another
 * section gets that section's missing child elements, taken from this file or, when a path
 * attribute is also set, from a section of another file loaded for the purpose. GetSection then
 * hands out the resulting accessors.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Helpers
{
	public class XmlConfigAccessor
	{
		private XmlDocument mXmlDocument;
		private Dictionary<string, XmlSectionAccessor> mSections;

		public XmlConfigAccessor()
		{
			this.mXmlDocument = new XmlDocument();
			mXmlDocument.XmlResolver = new XmlDummyResolver();
			this.mSections = new Dictionary<string, XmlSectionAccessor>();
		}

		public Dictionary<string, XmlSectionAccessor> GetSections()
		{
			return mSections;
		}

		public void SetSections(Dictionary<String, XmlSectionAccessor> sections)
		{
			this.mSections = sections;
		}
		

		public XmlConfigAccessor Load(string path)
		{
			try {
				this.mXmlDocument.Load(PathUtils.GetPath(path));
			}catch(Exception e) 
			{
				// A load failure is only logged; the code below still reads DocumentElement
				// afterwards.
				Debug.LogError( e.Message + " in file: "+path);
			}

			var nodes = this.mXmlDocument.DocumentElement.SelectNodes("section");
			foreach (XmlNode node in nodes)
			{
				var name = node.Attributes["name"].InnerText;
				// Every section needs a name attribute, and names must be unique; a duplicate name
				// makes Dictionary.Add throw.
				this.mSections.Add(name, new XmlSectionAccessor(node, name));
			}
			int itteration = 0;
			bool isDebug = false;
			// Include passes repeat until one adds nothing, since a chain such as A including B
			// including C needs B filled before A can copy from it; passes stop at 100, and after
			// 50 each newly applied include is logged.
			while(ProcessIncludes(isDebug) && itteration < 100) {
				itteration++;
				if(itteration > 50)
					isDebug = true;
			}
			if(itteration >= 100)
				Debug.LogError("XML Includes not processed at path: "+path);
			return this;
		}

		public XmlSectionAccessor GetSection(string section)
		{
			if (!this.mSections.ContainsKey(section))
			{
				throw new Exception("Section not founded: "+section);
			}
			return this.mSections[section];
		}

		public bool ProcessIncludes(bool debug = false)
		{
			var retVal = false;

			foreach(var section in this.mSections) {
				var include = section.Value.GetAttribute("include");
				var pathInclude = section.Value.GetAttribute("path");
				
				if (String.IsNullOrEmpty(include)) continue;
				// An include naming a section absent from this file, with no path, is skipped
				// without any message.
				if (this.mSections.ContainsKey(include) && String.IsNullOrEmpty(pathInclude)) {
					var tmp = retVal; 
					retVal |= section.Value.Include(this.mSections[include].GetNode(), debug);
					if(debug && !tmp && retVal)
						Debug.Log("Process include for: "+section.Value.GetNode().Attributes["name"].InnerText+" <= "+include);
					continue;
				}

				if (!String.IsNullOrEmpty(pathInclude))
				{
					// The other file is loaded again on every pass; once its children are present
					// here, Include adds nothing and the loop can end.
					var configOther = new XmlConfigAccessor();
					configOther.Load(pathInclude);
					var nodeOtherinclude = configOther.GetSection(include).GetNode();

					// Nodes of the other file belong to another XmlDocument and must be imported
					// before they can be appended; they are attached to this document's root and
					// then merged into the section.
					var newNodeInclude = mXmlDocument.ImportNode(nodeOtherinclude, true);
					mXmlDocument.DocumentElement.AppendChild(newNodeInclude);
					retVal |= section.Value.Include(newNodeInclude, false);
				}
			}
			return retVal;
		}
	}
}
