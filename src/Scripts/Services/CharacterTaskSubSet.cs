using System;
using System.Xml.Serialization;

namespace SydaVio.Services
{
	[Serializable]
	[XmlType(TypeName = "subset")]
	public class CharacterTaskSubSet
	{
		[XmlAttribute(typeof(string))]
		public string name;
		[XmlAttribute(typeof(bool))]
		public bool isLocked = true;
		[XmlAttribute(typeof(bool))]
		public bool isFullyOpened = false;
		[XmlAttribute(typeof(int))]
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
