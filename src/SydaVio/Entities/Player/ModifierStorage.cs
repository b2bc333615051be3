using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.Entities.Player
{
    // A character's rate modifiers (e.g. "spell_cooldown_modifier", the recharge speed of spells): 1 plus the
    // percent that global perks add under that key.
    public class ModifierStorage
    {
        public float GetModifier(string key)
        {
            GlobalPerkService perks = GameController.Service<GlobalPerkService>();
            // Without the perk service the modifier is 1; a perk value of 25 gives 1.25.
            return 1f + (perks != null ? perks.GetFloatValue(key, 0f) / 100f : 0f);
        }
    }
}
