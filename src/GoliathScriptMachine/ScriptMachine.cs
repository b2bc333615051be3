/*
 * Parses a .gds XML file, turns its elements into a tree of ScriptNode instances and nested lists,
 * and runs that tree in document order. Deserialize only loads the XML. CreateNodeAssembly must be
 * called before Execute or ExecuteResult, because until then the node list is empty and a run does
 * nothing. Each node gets this machine as its parent, a number in order of creation, and its
 * attributes other than class as parameters. While they run, nodes read and write metaData through
 * the machine, and globalContext holds the context given at assembly.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SydaVio;

namespace GoliathScriptMachine
{
    // Runs a .gds script: <script> holds <node class="..." param="..."/> and <block> elements, in order.
    // In a block (the script is one) a condition that fails stops the rest of that block; actions do.
    public class ScriptMachine
    {
        public Dictionary<string, object> metaData = new Dictionary<string, object>();
        public Dictionary<string, string> globalContext = new Dictionary<string, string>();

        private string path;
        private XmlElement script;
        private List<object> nodes = new List<object>();
        private int nodeCount;

        public static ScriptMachine Deserialize(string fullPath)
        {
            var document = new XmlDocument();
            document.Load(fullPath);
            return new ScriptMachine { path = fullPath, script = document.DocumentElement };
        }

        public static ScriptMachine DeserializeLocal(string path)
        {
            return Deserialize(PathUtils.GetPath(path));
        }

        public void CreateNodeAssembly(Dictionary<string, string> context)
        {
            globalContext = context ?? new Dictionary<string, string>();
            // Numbering restarts at each assembly and goes depth-first: a node followed by a block
            // of two nodes gives ids 0, 1 and 2.
            nodeCount = 0;
            nodes = CreateBlock(script);
        }

        private List<object> CreateBlock(XmlElement element)
        {
            var block = new List<object>();
            foreach (XmlNode child in element.ChildNodes)
            {
                var item = child as XmlElement;
                if (item == null)
                    continue;
                if (item.Name == "block")
                {
                    // A block stays a List<object> inside its parent's list; Run tells it from a
                    // node by that type and recurses into it.
                    block.Add(CreateBlock(item));
                    continue;
                }
                var className = item.GetAttribute("class");
                // An unknown class, or one not derived from ScriptNode, throws with the file path,
                // so one bad element stops the whole assembly.
                var type = CodeLoader.instance.LoadClass(className);
                if (type == null || !typeof(ScriptNode).IsAssignableFrom(type))
                    throw new InvalidOperationException(path + ": '" + className + "' names no script node class");
                // The true argument also allows a node class whose parameterless constructor is
                // not public.
                var node = (ScriptNode)Activator.CreateInstance(type, true);
                node.parent_machine = this;
                node.nodeId = (nodeCount++).ToString();
                foreach (XmlAttribute attribute in item.Attributes)
                    if (attribute.Name != "class")
                        node.parameters[attribute.Name] = attribute.Value;
                block.Add(node);
            }
            return block;
        }

        public void SetMeta(string key, object value)
        {
            metaData[key] = value;
        }

        public object GetMeta(string key)
        {
            object value;
            return metaData.TryGetValue(key, out value) ? value : null;
        }

        public Dictionary<string, string> GetMetaStringVariables()
        {
            var result = new Dictionary<string, string>();
            foreach (var item in metaData)
                if (item.Value is string)
                    result[item.Key] = (string)item.Value;
            return result;
        }

        public void Execute()
        {
            int result = -1;
            Run(nodes, false, ref result);
        }

        // The Result() of the first result node reached; -1 when the run reaches none.
        public int ExecuteResult()
        {
            int result = -1;
            Run(nodes, true, ref result);
            return result;
        }

        private bool Run(List<object> block, bool wantResult, ref int result)
        {
            foreach (var item in block)
            {
                var inner = item as List<object>;
                if (inner != null)
                {
                    // Only a found result ends the outer blocks too. When a condition fails
                    // inside, the inner run returns false and this block goes on with its next
                    // item.
                    if (Run(inner, wantResult, ref result))
                        return true;
                    continue;
                }
                var node = (ScriptNode)item;
                if (!node.Check())
                    return false;
                node.Do();
                // A node is a result node when its type overrides Result. It is asked only after
                // its Check passed and its Do ran; in Execute, such nodes just act and the run
                // goes on.
                if (wantResult && node.GetType().GetMethod("Result").DeclaringType != typeof(ScriptNode))
                {
                    result = node.Result();
                    return true;
                }
            }
            return false;
        }
    }
}
