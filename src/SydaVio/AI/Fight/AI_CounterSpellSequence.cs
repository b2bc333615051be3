/*
 * Casts a counter spell on behalf of entities under threat. The conditional picks the nearest
 * intent aimed at one of the configured entity targets and stores it under "intent". An animation
 * then plays, and its callback adds the configured damage effects to one end of that intent, after
 * which a dynamic reload runs. The "targeting" config chooses which end is used for sorting, the
 * radius check and effect application: "enemy" selects the intent's source, and any other value
 * selects its target. RequestInterrupt reruns the full intent search and the reload check.
 */
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.AI.Custom.GnarkBoss;
using System.Collections.Generic;
using System.Xml;

namespace SydaVio.AI.Fight
{
    public class AI_CounterSpellSequence : BTSequence
    {
        private IntentHandler intentHandler;

        public AI_CounterSpellSequence(GameEntity entity) : base(entity)
        {
            intentHandler = entity.GetComponent<IntentHandler>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, CheckCondition),
                new AI_ShowAnimation(entity, GetConfigString("сounter_spell_animation_name"), OnEndAnimationCallback, GetConfigString("сounter_spell_animation_marker")),
                new AI_DynamicReload(entity, ()=>GetConfigFloat("сounter_spell_reload"))
            };

            SetParentToChilds();
        }

        private void OnEndAnimationCallback()
        {
            // The callback gives up silently when no effects are configured, when nothing is
            // stored under "intent", or when the stored value is not IntentData.
            string[] effects = GetConfigStringArray("сounter_spell_effect") ;
            if(effects.Length == 0)
            {
                return;
            }

            if(!storage.ContainsKey("intent"))
            {
                return;
            }

            IntentData intentData = storage["intent"] as IntentData;
            if (intentData == null)
            {
                return;
            }

            // CheckTargeting is read again here, so the side chosen matches the one that passed
            // the radius check only if config is unchanged.
            GameEntity entityForApply = CheckTargeting() ? intentData.GetSource() : intentData.GetTarget();
            DamageEffectProcessor damageEffectProcessor = entityForApply.GetComponent<DamageEffectProcessor>();

            // Effects are added only when the chosen entity carries a DamageEffectProcessor.
            if (damageEffectProcessor != null)
            {
                for (int i = 0; i < effects.Length; i++)
                {
                    damageEffectProcessor.AddEffect(effects[i]);
                }
            }
        }

        private bool CheckCondition(GameEntity entity, BTNode node)
        {
            IntentData intent = GetIntent();
            // The intent is stored only when the reload check also passes.
            if (intent != null && CheckReload())
            {
                storage["intent"] = intent;
                return true;
            }

            return false;
        }

        private IntentData GetIntent()
        {
            if(CheckIntent())
            {
                List<IntentData> intentDatas = intentHandler.GetOnEntityIntents(GetConfigStringArray("сounter_spell_entity_targets"), GetConfigStringArray("сounter_spell_intent"));
                // Sorts ascending by distance to the chosen end of each intent. The comparer casts
                // the difference to int, so distances 4.8 and 4.2 give 0 and count as equal, and
                // their order is left to List.Sort.
                intentDatas.Sort((x, y) => (int)(entity.GetEffectiveDistance(CheckTargeting() ? x.GetSource().gameObject : x.GetTarget().gameObject) - entity.GetEffectiveDistance(CheckTargeting() ? y.GetSource().gameObject : y.GetTarget().gameObject)));
                GameEntity entityForCheck = CheckTargeting() ? intentDatas[0].GetSource() : intentDatas[0].GetTarget();
                // Only the first entry after sorting is tested against the radius; if it is
                // outside, null is returned.
                if (CheckDistance(entityForCheck))
                {
                     return intentDatas[0]; //дистанция до врага который пуляет в того для кого мы могли бы закастовать сетку
                }
            }
            return null;
        }

        private bool CheckTargeting()
        {
            // Exact, case-sensitive comparison with "enemy".
            return GetConfigString("targeting") == "enemy";
        }

        private bool CheckIntent()
        {
            return intentHandler.HaveIntentForEntity(GetConfigStringArray("сounter_spell_entity_targets"), GetConfigStringArray("сounter_spell_intent"));
        }


        private bool CheckDistance(GameEntity otherEntity)
        {
            // Strictly less than the radius, so an entity exactly at the radius is rejected.
            return entity.GetEffectiveDistance(otherEntity.gameObject) < GetConfigFloat("сounter_spell_radius");
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override bool RequestInterrupt()
        {
            // Each call sorts a fresh intent list, the same work the conditional does.
            return GetIntent() != null && CheckReload();
        }
    }
}
