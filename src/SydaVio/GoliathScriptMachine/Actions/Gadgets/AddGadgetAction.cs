/*
 * Appends this node's "action" and "name" values to the "actions" and "names" string arrays kept
 * in meta, so repeated runs build two lists that share the same index.
 */
using GoliathScriptMachine;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions.Gadgets
{
internal class AddGadgetAction : ScriptNode
{
	public override void Do()
	{
		var action = GetValueMeta("action") as string;
		var name = GetValueMeta("name") as string;		
		var actions = GetMeta("actions") as string[];
		var names = GetMeta("names") as string[];
		// If there is no actions array yet, both arrays start empty, so this is the only place
		// names gets created.
		if(actions == null)
		{
			actions = new string[] {};
			names = new string[] {};
		}

		// Array.Resize swaps in a new array one slot longer, for example 2 entries become 3 with
		// the new value at index 2. SetMeta must store the new references afterwards.
		System.Array.Resize(ref actions, actions.Length + 1);
		actions[actions.Length -1] = action;
		System.Array.Resize(ref names, names.Length + 1);
		names[names.Length -1] = name;
		SetMeta("actions", actions);
		SetMeta("names", names);
	}
}
}
