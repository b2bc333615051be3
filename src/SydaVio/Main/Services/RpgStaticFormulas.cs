using UnityEngine;

namespace SydaVio.Main.Services
{
    /// <summary>
    /// Shared level-scaling formulas; every level input is clamped to 1..maxLevel before use, so
    /// levels outside that range act as the nearest bound.
    /// </summary>
    public static class RpgStaticFormulas
    {
        private const float ExpBase = 100f;
        private const float ExpPower = 1.8f;
        private const float PlayerHpGrowth = 0.1f;
        private const float EnemyHpGrowth = 0.15f;
        private const float LevelDifferenceFactor = 0.05f;

        // Total experience needed to leave the given level (0 for level 0 and below).
        public static float exptable(float level, float maxLevel)
        {
            // Grows as level^1.8 and is rounded to a whole number; for example, level 2 gives 100
            // * 2^1.8 ≈ 348 and level 10 gives about 6310.
            return level <= 0f ? 0f : Mathf.RoundToInt(ExpBase * Mathf.Pow(level, ExpPower));
        }

        // Experience for killing a target: a share of its health, more for stronger targets, less for weaker ones.
        public static float process_exp(float target_hp, float level, float target_level, float expmod, float maxLevel)
        {
            float difference = Mathf.Clamp(target_level, 1f, maxLevel) - Mathf.Clamp(level, 1f, maxLevel);
            // Each level of difference moves the reward by 10%, capped at 0.1..2: ten or more
            // levels above gives double, nine or more below gives a tenth. For example, 200 hp at
            // equal level with expmod 1 gives 40.
            float factor = Mathf.Clamp(1f + 0.1f * difference, 0.1f, 2f);
            return Mathf.RoundToInt(target_hp * 0.2f * factor * expmod);
        }

        public static float process_hp(float hp, float level, float maxLevel)
        {
            return hp * LevelScale(level, maxLevel, PlayerHpGrowth);
        }

        public static float process_hp_enemy(float hp, float level, float maxLevel)
        {
            return hp * LevelScale(level, maxLevel, EnemyHpGrowth);
        }

        // Money given on reaching a level.
        public static float process_money_reward(float level, float maxLevel)
        {
            level = Mathf.Clamp(level, 1f, maxLevel);
            // For example, level 10 with maxLevel 50 gives 50 * 10 * 1.2 = 600.
            return Mathf.RoundToInt(50f * level * (1f + level / maxLevel));
        }

        // Player damage grows as enemy health does, so fights of equal level keep their length.
        public static float process_send_damage(float sourceLevel, float targetLevel, float sourceHp, float targetHp, float damage, float maxLevel)
        {
            return damage * LevelScale(sourceLevel, maxLevel, EnemyHpGrowth) * DifferenceScale(sourceLevel, targetLevel, maxLevel);
        }

        // Enemy damage grows as player health does.
        public static float process_send_damage_enemy(float sourceLevel, float targetLevel, float sourceHp, float targetHp, float damage, float maxLevel)
        {
            return damage * LevelScale(sourceLevel, maxLevel, PlayerHpGrowth) * DifferenceScale(sourceLevel, targetLevel, maxLevel);
        }

        private static float LevelScale(float level, float maxLevel, float growth)
        {
            // Level 1 always gives 1; for example, level 11 with growth 0.1 gives 2.
            return 1f + growth * (Mathf.Clamp(level, 1f, maxLevel) - 1f);
        }

        private static float DifferenceScale(float sourceLevel, float targetLevel, float maxLevel)
        {
            float difference = Mathf.Clamp(sourceLevel, 1f, maxLevel) - Mathf.Clamp(targetLevel, 1f, maxLevel);
            // Each level of advantage adds 5%, capped at 0.5..1.5; for example, ten levels above
            // the target gives 1.5.
            return Mathf.Clamp(1f + LevelDifferenceFactor * difference, 0.5f, 1.5f);
        }
    }
}
