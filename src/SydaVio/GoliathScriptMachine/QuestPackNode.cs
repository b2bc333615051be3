/*
 * Base node for quest-pack conditions that resolves "&"-prefixed values. GetValueMeta and
 * GetArrayValueMeta strip the "&" and pass the rest to GetStringValueForPack, which tries several
 * sources in a fixed order. CopyAllToContext seeds the machine's globalContext with its meta
 * string variables and, when a pack is given, the pack's values, leaving keys that are already
 * present untouched.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine
{
	public class QuestPackNode : ScriptNode
	{
		public override object GetValueMeta(string key)
		{
			var value = base.GetValueMeta(key);
			if (value is string) {
				var str = value as string;

				// Only string values are rewritten; "&reward" becomes a lookup of "reward", and
				// plain values pass through unchanged.
				if (str.StartsWith("&")) {
					return GetStringValueForPack(str.Substring(1));
				}
			}

			return value;
		}

		public void CopyAllToContext(QuestPack pack)
		{
			foreach (var item in parent_machine.GetMetaStringVariables())
			{
				if (!parent_machine.globalContext.ContainsKey(item.Key))
				{
					parent_machine.globalContext[item.Key] = item.Value;
				}
			}
			
			if (pack != null) {
				foreach (var item in pack.GetValuesFromPack())
				{
					if (!parent_machine.globalContext.ContainsKey(item.Key))
					{
						parent_machine.globalContext[item.Key] = item.Value;
					}
				}
			}
		}
		
		public void CopyAllToContext()
		{
			foreach (var item in parent_machine.GetMetaStringVariables())
			{
				if (!parent_machine.globalContext.ContainsKey(item.Key))
				{
					parent_machine.globalContext[item.Key] = item.Value;
				}
			}
		}

		public override object[] GetArrayValueMeta(string key)
		{
			var value = base.GetArrayValueMeta(key);
			for (int i = 0; i < value.Length; i++)
			{
				// Each "&" element is resolved on its own; non-string elements stay as they are.
				if (value[i] is string && (value[i] as string).StartsWith("&")) {
					value[i] = GetStringValueForPack((value[i] as string).Substring(1));
				}
			}
			return value;
		}

		public string GetStringValueForPack(string key, string def = null)
		{
			// Lookup order: pack value, then the context chain, then raw meta, then the entity
			// config; the first non-empty result wins, otherwise def is returned.
			var handlerId = GetStringFromContextRecursively("pack_id");
			var pack = GameController.Service<QuestStoryManager>().GetPack(handlerId);
			
			string result = null;
			
			if (pack != null)
			{
				result = pack.GetValueFromPack(key);
			}
			
			// изучим по приоритету у невыгруженного объекта
			if (string.IsNullOrEmpty(result))
			{
				result = GetStringFromContextRecursively(key);
			}
			
			if (string.IsNullOrEmpty(result))
			{
				var meta = base.GetValueMeta(key) as string;
				if (meta != null && meta.StartsWith("&"))
				{
					// A meta value that points back to its own key, such as key "a" holding "&a",
					// resolves to null instead of looking itself up again.
					meta = meta.Substring(1) == key ? null : GetStringValueForPack(meta.Substring(1));
				}
				result = meta;
			}

			if (string.IsNullOrEmpty(result))
			{
				GameEntity ge = GetMeta("Entity") as GameEntity;
				
				// для выгруженных объектов
				if (ge != null)
				{
					result = ge.config.GetString(key, "");
				}
			}
			
			return string.IsNullOrEmpty(result) ? def : result;
		}

	}
}
