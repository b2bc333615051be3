/*
 * Helpers for building and reading XmlNode trees. AppendChildFast and AppendAttribute create
 * elements and attributes through the node's OwnerDocument. The Get*Attribute readers return a
 * typed attribute value, or the supplied default when the attribute is absent. GetVector3Attribute
 * builds on GetFloatAttribute to read one vector from three attributes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydaVio.Helpers;
using SydaVio.Components.ControlSystem.ActionMachine;

namespace SydaVio.Extensions
{
    public static class XmlExtensions
    {
        public static System.Xml.XmlNode AppendChildFast(this System.Xml.XmlNode self, string name, Dictionary<string, string> attributes)
        {
            // The element gets an empty namespace URI and is attached before its attributes are
            // added. Its attributes are created by the same owner document.
            System.Xml.XmlNode node = self.OwnerDocument.CreateNode(System.Xml.XmlNodeType.Element, name, "");
            self.AppendChild(node);
            if (attributes != null)
            {
                foreach (var pair in attributes)
                {
                    System.Xml.XmlAttribute attr = self.OwnerDocument.CreateAttribute(pair.Key);
                    attr.InnerText = pair.Value;
                    node.Attributes.Append(attr);
                }
            }
            return node;
        }

        public static void AppendAttribute(this System.Xml.XmlNode self, string key, string value)
        {
            System.Xml.XmlAttribute attr = self.OwnerDocument.CreateAttribute(key);
            attr.InnerText = value;
            self.Attributes.Append(attr);
        }

        public static string GetStringAttribute(this System.Xml.XmlNode self, string name, string defaultValue = "")
        {
            // Absence is detected by the attribute indexer returning null. An empty attribute
            // value still counts as present and is returned.
            if (self.Attributes[name] != null) return self.Attributes[name].Value;
            return defaultValue;
        }

        public static float GetFloatAttribute(this System.Xml.XmlNode self, string name, float defaultValue = 0)
        {
            // Invariant culture makes "1.5" parse the same on any locale. Malformed text throws
            // FormatException instead of falling back to the default.
            if (self.Attributes[name] != null) return float.Parse(self.Attributes[name].Value, System.Globalization.CultureInfo.InvariantCulture);
            return defaultValue;
        }

        public static bool GetBoolAttribute(this System.Xml.XmlNode self, string name, bool defaultValue = false)
        {
            // bool.Parse accepts "true" or "false" in any letter case; any other present value
            // throws.
            if (self.Attributes[name] != null) return bool.Parse(self.Attributes[name].Value);
            return defaultValue;
        }

        public static Vector3 GetVector3Attribute(this System.Xml.XmlNode self, string name, Vector3 defaultValue)
        {
            // Attribute names are the prefix plus a letter, so name "pos" reads "posx", "posy" and
            // "posz". Any missing one keeps the matching component of defaultValue.
            Vector3 vector3 = defaultValue;
            vector3.x = self.GetFloatAttribute(name+"x", vector3.x);
            vector3.y = self.GetFloatAttribute(name+"y", vector3.y);
            vector3.z = self.GetFloatAttribute(name+"z", vector3.z);
            return vector3;
        }
    }
}
