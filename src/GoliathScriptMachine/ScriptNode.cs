/*
 * Base of every node the script machine builds: Do does nothing, Check passes and Result gives -1,
 * so a subclass overrides only the part it plays. The machine fills parameters from the element's
 * attributes and sets parent_machine, and the meta and context helpers all go through that
 * machine, so they need an assembled node.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GoliathScriptMachine
{
    // One node of a GDS script: an action (Do), a condition (Check) or a result (Result), with its script parameters.
    public class ScriptNode
    {
        public ScriptMachine parent_machine;

        internal Dictionary<string, string> parameters = new Dictionary<string, string>();
        internal string nodeId;

        public virtual void Do()
        {
        }

        public virtual bool Check()
        {
            return true;
        }

        /// <summary>
        /// ScriptMachine counts a node as a result node only when its type overrides this method,
        /// whatever value it returns.
        /// </summary>
        public virtual int Result()
        {
            return -1;
        }

        public string GetNodeId()
        {
            return nodeId;
        }

        public string GetValue(string key, string def)
        {
            string value;
            return parameters.TryGetValue(key, out value) ? value : def;
        }

        /// <summary>
        /// Splits on commas and trims each item: "a, b ,c" gives a, b and c. A missing key gives an
        /// empty array, and an empty value gives one empty item.
        /// </summary>
        public string[] GetArrayValue(string key)
        {
            var value = GetValue(key, null);
            if (value == null)
                return new string[0];
            var items = value.Split(',');
            for (int i = 0; i < items.Length; i++)
                items[i] = items[i].Trim();
            return items;
        }

        // A parameter whose value starts with "$$" or "#" names a meta entry of the machine and gives that entry.
        public virtual object GetValueMeta(string key)
        {
            return ResolveMeta(GetValue(key, null));
        }

        public virtual object[] GetArrayValueMeta(string key)
        {
            var result = new List<object>();
            foreach (var item in GetArrayValue(key))
            {
                var value = ResolveMeta(item);
                // A collection value other than a string is flattened in: "#list, x" with a
                // two-item list under #list gives three items.
                if (value is IEnumerable && !(value is string))
                    foreach (var x in (IEnumerable)value)
                        result.Add(x);
                else
                    result.Add(value);
            }
            return result.ToArray();
        }

        public object GetMeta(string key)
        {
            return parent_machine.GetMeta(key);
        }

        public void SetMeta(string key, object value)
        {
            parent_machine.SetMeta(key, value);
        }

        // The machine's own context first, then the contexts it was started from ("parent_context" meta).
        public string GetStringFromContextRecursively(string key)
        {
            string value;
            if (parent_machine.globalContext.TryGetValue(key, out value))
                return value;
            // Only one level of parent context is read; a key found in neither gives null.
            var parent = GetMeta("parent_context") as Dictionary<string, string>;
            if (parent != null && parent.TryGetValue(key, out value))
                return value;
            return null;
        }

        private object ResolveMeta(string value)
        {
            // The whole text must be a key of metaData; any value without such an entry comes back
            // as the text itself.
            if (value != null && (value.StartsWith("$$") || value.StartsWith("#")) && parent_machine.metaData.ContainsKey(value))
                return parent_machine.metaData[value];
            return value;
        }
    }
}
