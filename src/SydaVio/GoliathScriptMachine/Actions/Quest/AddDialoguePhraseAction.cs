/*
 * Adds a phrase to the dialogue stack of the entity in the node's "Entity" meta value, attaching a
 * DialogueStack component first if the entity has none.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest
{	
	using global::GoliathScriptMachine;
	using SydaVio.Components.GDS;
	using SydaVio.Core;
	using UnityEngine;

	/// <summary>
	/// <![CDATA[
	///	<On run="AddDialoguePhraseAction">
	///		<Do name="AddDialoguePhraseAction" dialogue="" phrase="" meta:Entity="@ImplantTable"/>
	///	</On>
	///]]>
	/// </summary>
	class AddDialoguePhraseAction : ScriptNode
	{
		public override void Do()
		{
			GameEntity actor = this.GetMeta("Entity") as GameEntity;
			var stack = actor.GetComponent<DialogueStack>();
			// The stack is created on demand so that the first phrase for an entity still has a
			// place to go.
			if (stack == null) {
				stack = actor.gameObject.AddComponent<DialogueStack>();
			} 

			stack.AddPhrase(
				this.GetValueMeta("phrase") as string, 
				this.GetValueMeta("dialogue") as string);
		}
	}
}
