/*
 * Wraps the RPG formulas, passing each one the max_level read from rpg.xml in the constructor. The
 * entity-based overloads gather levels and max health from components before calling a formula.
 * EvaluateSendDamage picks the player or enemy damage formula depending on whether the source is
 * the player.
 */
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Components.Character;
using SydaVio.Main.Components.Character.Interfaces;
using SydaVio.Helpers;
using SydaVio.Extensions;
using System.Xml;

namespace SydaVio.Main.Services
{
    public class LevelService : BaseService
    {
        public int maxLevel;

        public LevelService()
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = new XmlDummyResolver();
            xml.Load(PathUtils.GetPath("data/config/rpg.xml"));

            // max_level must be a direct child of the root element and hold an integer; otherwise
            // construction throws.
            maxLevel = int.Parse(xml.DocumentElement.SelectSingleNode("max_level").InnerText);
        }

        public float EvaluateExpTable(float level)
        {
            return RpgStaticFormulas.exptable(level, maxLevel);
        }

        public float EvaluateExp(float target_hp, float level, float target_level, float expmod = 1.0f)
        {
            return RpgStaticFormulas.process_exp(target_hp, level, target_level, expmod, maxLevel);
        }

        /// <summary>
        /// The killed enemy must have both a HealthComponent and an ILevelInterface. expmod
        /// defaults to 1 when the config does not set it.
        /// </summary>
        public float EvaluateExp(GameEntity killedEnemy)
        {
            return EvaluateExp(
                killedEnemy.GetComponent<HealthComponent>().MaxAmount,
                GameController.instance.playerEntity.levelManager.GetLevel(),
                killedEnemy.GetComponent<ILevelInterface>().GetLevel(),
                killedEnemy.config.GetFloat("expmod", 1.0f)
            );
        }

        public float EvaluateHP(float hp, float level)
        {
            return RpgStaticFormulas.process_hp(hp, level, maxLevel);
        }

        public float EvaluateHPEnemy(float hp, float level)
        {
            return RpgStaticFormulas.process_hp_enemy(hp, level, maxLevel);
        }

        public float GetMoneyReward(float level)
        {
            return RpgStaticFormulas.process_money_reward(level, maxLevel);
        }

        /// <summary>
        /// Missing components fall back: a level to the world's defaultLevel and max health to 100.
        /// A target without a level takes the source's level, so a level-5 source hitting a
        /// levelless target is computed as 5 against 5. When neither side has a level, both use
        /// defaultLevel.
        /// </summary>
        public float EvaluateSendDamage(GameEntity sourceEntity, GameEntity targetEntity, float damage)
        {
            ILevelInterface sourceLevelComponent = sourceEntity.GetComponent<ILevelInterface>();
            ILevelInterface targetLevelComponent = targetEntity.GetComponent<ILevelInterface>();

            HealthComponent sourceHealthComponent = sourceEntity.GetComponent<HealthComponent>();
            HealthComponent targetHealthComponent = targetEntity.GetComponent<HealthComponent>();

            // This must come before the level reads so that the target's fallback uses the
            // source's component.
            if (targetLevelComponent == null) targetLevelComponent = sourceLevelComponent;

            float sourceLevel = GameController.instance.worldFacade.defaultLevel;
            float targetLevel = GameController.instance.worldFacade.defaultLevel;
            float sourceHp = 100;
            float targetHp = 100;

            if (sourceLevelComponent != null) sourceLevel = sourceLevelComponent.GetLevel();
            if (targetLevelComponent != null) targetLevel = targetLevelComponent.GetLevel();

            if (sourceHealthComponent != null) sourceHp = sourceHealthComponent.MaxAmount;
            if (targetHealthComponent != null) targetHp = targetHealthComponent.MaxAmount;

            if (sourceEntity.gameObject.IsPlayer())
            {
                return RpgStaticFormulas.process_send_damage(sourceLevel, targetLevel,
                    sourceHp, targetHp, damage, maxLevel);
            }
            else
            {
                return RpgStaticFormulas.process_send_damage_enemy(sourceLevel, targetLevel,
                    sourceHp, targetHp, damage, maxLevel);
            }
        }

        /// <summary>
        /// Clamps into 1..maxLevel. With maxLevel 50, 0 gives 1 and 60 gives 50.
        /// </summary>
        public int ClampLevel(int level)
        {
            if (level < 1) return 1;
            else if (level > maxLevel) return maxLevel;

            return level;
        }
    }
}
