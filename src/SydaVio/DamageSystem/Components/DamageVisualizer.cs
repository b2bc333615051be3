/*
 * Turns a received DamageBlock into labels through the FloatDamageController service, all at the
 * entity's height above its position, and shows nothing for an entity that isn't visible. Each
 * damage whose rounded resistance value is above zero shows that number, red on heroes, yellow
 * when critical, white otherwise; each float label shows in yellow; and a non-effect block with
 * damages that all round to zero shows its block label in gray.
 */
using UnityEngine;
using SydaVio.Components;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.UI.FloatDamage;

namespace SydaVio.DamageSystem.Components
{
    // Shows the damage an entity receives as floating labels over it: the values, the effect labels, or the block label.
    public class DamageVisualizer : BaseComponent
    {
        public void OnDamageReceive(DamageBlock damageBlock)
        {
            if (Entity == null || !Entity.IsVisible() || GameController.instance == null) return;

            FloatDamageController labels = GameController.Service<FloatDamageController>();
            if (labels == null) return;

            Vector3 position = Entity.cachedTransform.position + Vector3.up * Entity.height;
            bool isHero = Entity.config != null && Entity.config.table == "heroes";
            bool anyDamage = false;

            for (int i = 0; i < damageBlock.GetDamageCount(); i++)
            {
                Damage damage = damageBlock.GetDamage(i);
                // Rounding means a damage below 0.5 shows no number and does not count as damage.
                int value = Mathf.RoundToInt(damage.GetResistanceDamage());
                if (value > 0)
                {
                    anyDamage = true;
                    Color color = isHero ? Color.red : damage.IsContainInstantEffect("critical") ? Color.yellow : Color.white;
                    labels.Show(Entity, position, color, value.ToString());
                }
                foreach (string label in damage.floatLabels)
                {
                    labels.Show(Entity, position, Color.yellow, label._());
                }
            }

            if (!anyDamage && !damageBlock.isEffectDamage && damageBlock.GetDamageCount() > 0)
            {
                labels.Show(Entity, position, Color.gray, damageBlock.blockLabel._());
            }
        }
    }
}
