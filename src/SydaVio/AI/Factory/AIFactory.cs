/*
 * Builds a behaviour tree for a game entity from XML, read either from a file path or from a
 * string. Both loaders take the first child of the document's first node as the root and pass it
 * to a recursive deserializer. That deserializer turns each "node" element into a BTNode of a
 * class looked up by name, building its "node" and "inc" children first and passing them to the
 * constructor. An "inc" element loads another XML file from the behaviours config folder,
 * substitutes variable values and adds data elements, then deserializes that file's top-level
 * children in its place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.AI.Factory
{
    public static class AIFactory 
    {
        public static BTree LoadFromXml(GameEntity entity, string path)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = new XmlDummyResolver();
            document.Load(PathUtils.GetPath(path));            

            XmlNode node = document.FirstChild.FirstChild;

            // First() throws if the root yields no nodes, such as a comment or an element that is
            // neither "node" nor "inc". Only the first node is kept when an "inc" root expands to
            // several.
            BTNode bTNode = Deserialize(entity, node).First();
            
            return new BTree(entity, bTNode);
        }
        
        public static BTree LoadFromXmlContent(GameEntity entity, string content)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = new XmlDummyResolver();
            document.LoadXml(content);

            XmlNode node = document.FirstChild.FirstChild;

            BTNode bTNode = Deserialize(entity, node).First();
            
            return new BTree(entity, bTNode);
        }

        /// <summary>
        /// Returns no nodes for comments and unknown elements, one node for "node", and any number
        /// of nodes for "inc". The element name is matched case-insensitively.
        /// </summary>
        private static BTNode[] Deserialize(GameEntity entity, XmlNode node)
        {
            
            if(node.NodeType == XmlNodeType.Comment)
                return new BTNode[] { };

            if (node.LocalName.ToLower() == "inc")
            {
                List<string> varNamesDefault = new List<string>();
                List<string> varNamesValue = new List<string>();
                string file = node.GetStringAttribute("file");
                // The file attribute is resolved relative to the data/config/behaviours folder.
                string filaFullPath = Path.Combine(PathUtils.GetPath("data/config/behaviours"), file);
		
                XmlDocument document = new XmlDocument();
                document.XmlResolver = new XmlDummyResolver();
                document.Load(filaFullPath);
		
                XmlNodeList varNodeList = node.SelectNodes("var");
                XmlNodeList newNodeList = node.SelectNodes("new");
                // GetElementsByTagName searches the whole included document, so "data" and "node"
                // elements at any depth are affected.
                XmlNodeList data_list = document.GetElementsByTagName("data");
                XmlNodeList nodeList = document.GetElementsByTagName("node");
		
                // A data text such as "speed:3" records the default name "speed" and the value
                // "3". Text without a colon is skipped, and for "a:b:c" only "a" and "b" are kept.
                for(int i = 0; i < data_list.Count; ++i)
                {
                    var splitArray = data_list[i].InnerText.Split(new char[]{':'}, System.StringSplitOptions.RemoveEmptyEntries);
                    if(splitArray.Length > 1)
                    {
                        varNamesDefault.Add(splitArray[0]);
                        varNamesValue.Add(splitArray[1]);
                    }
                }
		
                // Each var child of the inc element, e.g. a var named "speed" with text "5",
                // overrides the value of every default with that name.
                for (int i = 0; i < varNodeList.Count; ++i)
                {
                    for(int a = 0; a < varNamesDefault.Count; ++a)
                    {
                        if(varNamesDefault[a] == varNodeList[i].GetStringAttribute("name"))
                        {
                            varNamesValue[a] = varNodeList[i].InnerText;
                        }
                    }
                }
		
                // Walks the data elements in the same order and with the same colon test as the
                // first pass, so valueIndex stays aligned with varNamesValue. "speed:3" becomes
                // "5" if overridden and "3" otherwise.
                int valueIndex = 0;
                for(int i = 0; i < data_list.Count; ++i)
                {
                    if(data_list[i].InnerText.Split(new char[]{':'}, System.StringSplitOptions.RemoveEmptyEntries).Length > 1)
                        data_list[i].InnerText = varNamesValue[valueIndex++];
                }
		
                // Each "new" child appends a data element, named by its name attribute and holding
                // its text, to every included node whose class equals its selected_node attribute.
                for (int i = 0; i < newNodeList.Count; ++i)
                {
                    for (int a = 0; a < nodeList.Count; ++a)
                    {
                        if (nodeList[a].GetStringAttribute("class") == newNodeList[i].GetStringAttribute("selected_node"))
                        {
                            XmlElement elem = document.CreateElement("data");
                            elem.SetAttribute("name", newNodeList[i].GetStringAttribute("name"));
                            elem.InnerText = newNodeList[i].InnerText;
                            nodeList[a].AppendChild(elem);
                        }
                    }
                }

                // All top-level children of the included document are deserialized, so one inc can
                // add several siblings to its parent's child list.
                return Deserialize(entity, document.FirstChild.ChildNodes);
            }	
            
            if (node.LocalName.ToLower() == "node")
            {
                // The "global" entry of the behaviours table can map the class attribute to
                // another class name; the attribute itself is the fallback.
                string classTypeName = node.GetStringAttribute("class");
                classTypeName =
                    ConfigDatabase.instance.GetTable("behaviours").GetString("global", classTypeName, classTypeName);

                Type type = CodeLoader.instance.LoadClass(classTypeName);
                if (type != null)
                {
                    // Only direct "node" and "inc" children become child nodes; other children,
                    // such as data elements, stay in the XML passed to SetXML.
                    XmlNodeList childs = node.SelectNodes("node|inc");

                    BTNode bTNode;
                    
                    if (childs.Count > 0)
                    {
                        // A class used with children needs a (GameEntity, BTNode[]) constructor,
                        // otherwise a (GameEntity) one; Activator throws if the constructor is
                        // missing.
                        bTNode = Activator.CreateInstance(type, entity, Deserialize(entity, childs)) as BTNode;
                    }
                    else
                    {
                        bTNode = Activator.CreateInstance(type, (object)entity) as BTNode;
                    }
                    
                    // SetXML runs only after the node and all of its children are constructed.
                    bTNode.SetXML(node);
                    
                    return new BTNode[]{ bTNode };
                    
                }
                else
                {
                    // One unresolved class name aborts the whole load.
                    throw new System.Exception("AI class not found: " + classTypeName);
                }
            }
            
            return new BTNode[] {};
        }

        /// <summary>
        /// Flattens the results of each node in order, so an inc expanding to several nodes adds
        /// all of them.
        /// </summary>
        private static BTNode[] Deserialize(GameEntity entity, XmlNodeList nodeList)
        {
            List<BTNode> list = new List<BTNode>();
            
            foreach (XmlNode node in nodeList)
            {
                list.AddRange(Deserialize(entity, node));
            }

            return list.ToArray();
        }
    }
}
