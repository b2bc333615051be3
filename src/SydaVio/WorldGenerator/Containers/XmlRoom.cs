/*
 * Builds a selector tree mirroring a rooms XML element. Room elements become leaves that return
 * their own node, and any other child element becomes a nested group. A group whose select value
 * rounds to 1 or more keeps only that many randomly chosen children each time SelectRooms runs and
 * recurses into them. A group without it returns rooms from all of its children.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using SydaVio.Extensions;

namespace SydaVio.WorldGenerator.Containers
{
	public class XmlRoom : IXMLRoomSelector
	{	
		private string path;
		private XmlNode node;

		public XmlRoom(XmlNode node)
		{
			this.path = node.InnerText;
			this.node = node;
		}
		
		public XmlNode [] SelectRooms(){
			return new XmlNode[] { node};
		}
	}
	
	public class XmlGroup: IXMLRoomSelector{
		private List<IXMLRoomSelector> childs;		
		private float limit = 0;
		public XmlGroup(XmlNode node){			
			// Rounded to a whole number, so 1.4 acts as 1 and 0.4 acts as "take all".
			limit = Mathf.RoundToInt(node.GetFloatAttribute("select", 0.0f));
			childs = new List<IXMLRoomSelector>();
			foreach (XmlNode childNode in node.ChildNodes){				
				if(childNode.Name == "room") {					
					childs.Add(new XmlRoom(childNode));
				}else{					
					childs.Add(new XmlGroup(childNode));
				}
			}
						
		}
		
		public XmlNode [] SelectRooms(){
			var result = new List<XmlNode>();
			if(limit < 1) {
				foreach(var child in childs){
					result.AddRange(child.SelectRooms());
				}
			}else{
				var _childs = new List<IXMLRoomSelector>(childs);
				// Removes random children until the count reaches the limit, keeping the survivors
				// in document order, e.g. 5 children with select 2 drop 3; with no more children
				// than the limit, none are removed.
				while(_childs.Count > limit) { _childs.RemoveAt(Random.Range(0, _childs.Count)); }
				foreach(var child in _childs){
					result.AddRange(child.SelectRooms());
				}
			}
			return result.ToArray();
		}
	}
}
