/*
 * Acts at once with no running phase: use posts the start sound event "Play_Spell_" plus the sound
 * key plus "_Start", then applies the self effect.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;

namespace SydaVio.Components.ControlSystem.SpellActions
{
	public class ImmediatelySpell : SpellAction
	{
		public ImmediatelySpell(string name, string path, CharacterEntity characterEntity)
			: base(name, path, characterEntity)
		{
		}

		public override bool CanUseWithoutAction()
		{
			return true;
		}

		public override void UseWithoutAction()
		{
			characterEntity.cachedTransform.AudioPostEvent("Play_Spell_" + GetSoundKey() + "_Start");
			AddSelfEffect();
		}
	}
}
