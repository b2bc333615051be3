/*
 * XML-serializable "set" element holding a name attribute and a "subsets" array of
 * CharacterTaskSubSet entries.
 */
using System;
using System.Xml.Serialization;
namespace SydaVio.Services
{
	[Serializable]
	[XmlType(TypeName = "set")]
	public class CharacterTaskSet
	{
		[XmlAttribute]
		public string name;
		[XmlArray("subsets")]
		[XmlArrayItem(typeof(CharacterTaskSubSet))]
		public CharacterTaskSubSet[] subSets;
		/// <summary>
		/// XmlSerializer needs this parameterless constructor.
		/// </summary>
		public CharacterTaskSet()
		{
		}
		public CharacterTaskSet(string name)
		{
			this.name = name;
		}
	}
}
