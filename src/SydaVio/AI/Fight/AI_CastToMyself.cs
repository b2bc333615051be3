/*
 * A behaviour-tree sequence in which the entity casts configured effects on itself when it has a
 * target and the reload check passes. SetXML stores the current game time and the reload_time
 * config in storage, then builds a condition, an animation step and a reload step. When the
 * animation ends, its callback adds each configured effect through the entity's damage effect
 * processor, shows configured text over the character and posts an audio event named after the
 * entity.
 */
using System.Xml;
using UnityEngine;
using SydaVio;
using SydaVio.AI.Fight.block;
using SydaVio.AI.Timeout;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.AI.Custom.GnarkBoss;
using SydaVio.Services;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Extensions;

namespace SydaVio.AI.Fight
{
    public class AI_CastToMyself : BTSequence
    {
        private DamageEffectProcessor damageEffectProcessor;

        public AI_CastToMyself(GameEntity entity) : base(entity, null)
        {
            damageEffectProcessor = entity.GetComponent<DamageEffectProcessor>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);
            
            // The reload keys are seeded at setup with the current game time and the configured
            // reload_time.
            storage["reloadTime"] = GameController.instance.gameTime;
            storage["reloadTimeout"] = GetConfigFloat("reload_time");
            
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, ((a, b) =>
                {
                    if (entity.IsHaveTarget() && CheckReload())
                    {
                        return true;
                    }
                    else
                    {
                        // When the cast is not possible, the sequence sleeps for 1 before it is
                        // tried again.
                        Sleep(1);
                        return false;
                    }
                })),
                new AI_ShowAnimation(entity, GetConfigString("animation_name"), OnEndAnimationCallback,
                    GetConfigString("event")),
                new AI_DynamicReload(entity, () => GetConfigFloat("reload_time")),
            };
            
            SetParentToChilds();
        }

        void OnEndAnimationCallback()
        {
            // Without a DamageEffectProcessor the callback does nothing: no effects, no text and
            // no sound.
            if (damageEffectProcessor == null)
                return;
            
            string[] effects = GetConfigStringArray("effect");
            for (int i = 0; i < effects.Length; i++)
            {
                damageEffectProcessor.AddEffect(effects[i]);
            }
            
            // The text is shown with a duration argument of 2.
            GameController.Service<TextOverCharacterService>().Show(entity, GetConfigString("text"), 2);
            
            // The audio event name is the entity name plus "_CastToMyself", so each entity kind
            // needs its own event.
            entity.cachedTransform.AudioPostEvent(entity.name + "_CastToMyself");
        }
        
        public override bool RequestInterrupt()
        {
            if (entity.IsHaveTarget() && CheckReload())
            {
                return true;
            }
            else
            {
                // A failed interrupt request also backs off with Sleep(1).
                Sleep(1);
                return false;
            }
        }

        public override bool CanInterrupt()
        {
            return false;
        }
    }
}
