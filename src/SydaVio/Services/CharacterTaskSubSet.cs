/*
 * XML-serializable "subset" element with name, lock, opened and index attributes and a "parts"
 * array of CharacterTaskPart.
 */
using System;
using System.Xml.Serialization;

namespace SydaVio.Services
{
	[Serializable]
	[XmlType(TypeName = "subset")]
	public class CharacterTaskSubSet
	{
		[XmlAttribute]
		public string name;
		/// <summary>
		/// A subset starts locked when the XML leaves out this attribute.
		/// </summary>
		[XmlAttribute]
		public bool isLocked = true;
		[XmlAttribute]
		public bool isFullyOpened = false;
		[XmlAttribute]
		public int index = 0;
		[XmlArray("parts")]
		[XmlArrayItem(typeof(CharacterTaskPart))]
		public CharacterTaskPart[] parts;
		public CharacterTaskSubSet()
		{
		}
		public CharacterTaskSubSet(string name)
		{
			this.name = name;
		}
	}
}
