/*
 * Describes the typed layout of an event's data array from XML and compiles rule XML against it.
 * The constructor records each event key and its declared type in order. CompileRule maps each
 * rule condition's key to that position and converts its text value to the matching type. The
 * result is a Rule whose indexes point into the data array.
 */
using System;
using System.Linq;
using System.Xml;
using SydaVio.Core;
using SydaVio.Extensions;

namespace SydaVio.Achievements
{
    public class Scheme
    {
        /// <summary>
        /// Parallel to m_Names: the declared type at each position of the event's data.
        /// </summary>
        private Type[] m_Types;
        private string[] m_Names;

        /// <summary>
        /// Accepts only the six type names below; any other throws, so a mistyped type in the
        /// config stops loading.
        /// </summary>
        public Scheme(XmlNode xmlNode)
        {
            XmlNodeList eventNodes = xmlNode.SelectNodes("event");
            m_Types = new Type[eventNodes.Count];
            m_Names = new string[eventNodes.Count];

            for (int i = 0; i < eventNodes.Count; i++)
            {
                var name = eventNodes[i].GetStringAttribute("key");
                var type = eventNodes[i].GetStringAttribute("type");
                m_Names[i] = name;

                switch (type)
                {
                    case "string[]":
                        {
                            m_Types[i] = typeof(string[]);
                            break;
                        }
                    case "string":
                        {
                            m_Types[i] = typeof(string);
                            break;
                        }
                    case "int":
                        {
                            m_Types[i] = typeof(int);
                            break;
                        }
                    case "int[]":
                        {
                            m_Types[i] = typeof(int[]);
                            break;
                        }

                    case "bool":
                        {
                            m_Types[i] = typeof(bool);
                            break;
                        }
                    case "bool[]":
                        {
                            m_Types[i] = typeof(bool[]);
                            break;
                        }
                    default:
                        throw new Exception(string.Format("Type {0} not found", type));
                }
            }
        }

        /// <summary>
        /// A key missing from the scheme gives index -1 from Array.IndexOf, and m_Types[-1] then
        /// throws IndexOutOfRangeException.
        /// </summary>
        public Rule CompileRule(XmlNode node, string ruleName)
        {
            var eventNodes = node.SelectNodes("event");

            var indexes = new int[eventNodes.Count];
            var values = new object[eventNodes.Count];
            var invertFlags = new bool[eventNodes.Count];
            string[] comparsionTypes = new string[eventNodes.Count];

            for (int i = 0; i < eventNodes.Count; i++)
            {
                var name = eventNodes[i].GetStringAttribute("key");
                var value = eventNodes[i].GetStringAttribute("value");
                var invert = eventNodes[i].GetBoolAttribute("invert");
                // An empty comparsionType makes Rule use plain equality or membership.
                var comparsionType = eventNodes[i].GetStringAttribute("comparsionType", string.Empty);


                //get index from name
                var nameIndex = Array.IndexOf<string>(m_Names, name);

                object realValue;

                // Array-typed keys store one element value: type string[] with value "sword"
                // stores the string "sword", which Rule then looks for inside the event's array.
                // Convert.ChangeType throws FormatException for text such as "abc" on int.
                if (m_Types[nameIndex].IsArray)
                {
                    var changedValue = Convert.ChangeType(value, m_Types[nameIndex].GetElementType());

                    realValue = changedValue;
                }
                else
                {
                    var changedValue = Convert.ChangeType(value, m_Types[nameIndex]);
                    realValue = changedValue;
                }

                indexes[i] = nameIndex;
                values[i] = realValue;
                invertFlags[i] = invert;
                comparsionTypes[i] = comparsionType;
            }


            return new Rule(indexes, values, invertFlags, comparsionTypes, ruleName);
        }
    }
}
