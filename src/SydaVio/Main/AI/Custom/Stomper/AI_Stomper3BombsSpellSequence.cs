/*
 * Runs the three-bomb spell attack as an ordered sequence. It acquires an enemy, selects
 * "Stomper3BombsSpell" and requires BafHealth to be false. It then passes a reload gate using
 * bombSpellReload2 and moves to the target. Finally it waits a random prepare time, casts through
 * AI_StomperFirstCastSpellNode and waits a random cooldown. RequestInterrupt asks to take over
 * once the parent's stored reload window has elapsed.
 */
using System;
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Main.AI.Custom.Stomper
{
    public class AI_Stomper3BombsSpellSequence : BTSequence
    {
        private WeaponManager weaponManager;
        private HealthComponent healthComponent;

        public AI_Stomper3BombsSpellSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            healthComponent = entity.GetComponent<HealthComponent>();
            // Each child runs only after the previous one succeeds. Both timeout delegates take
            // their ranges from the weapon that is current when they are called.
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, "Stomper3BombsSpell"),
                new BTConditionalNode(entity, Condition),
                new AI_Reload(entity, entity.config.GetFloat("bombSpellReload2")),
                new AI_MoveToTarget(entity, true),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),

                new AI_StomperFirstCastSpellNode(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };
            
            // Called after childNodes is set, because the children share data such as "target"
            // through parent.storage.
            SetParentToChilds();
        }

        private bool Condition(GameEntity entity, BTNode node)
        {
            // The attack proceeds only while BafHealth is false.
            return !healthComponent.BafHealth;
        }

        

        private float GetRandomPrepareTimeout()
        {
            // Float Random.Range between the current weapon's configured bounds, defaulting to 0
            // and 1 seconds.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }
        
        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }

        public override bool RequestInterrupt()
        {
            // Example: reloadTime 40, reloadTimeout 2.5, gameTime 43 gives 3 > 2.5, so it
            // interrupts if BafHealth is false. Both keys must hold non-null floats.
            if (parent.storage["reloadTime"] != null && parent.storage["reloadTimeout"] != null && GameController.instance.gameTime - (float) parent.storage["reloadTime"] > (float) parent.storage["reloadTimeout"] && !healthComponent.BafHealth)
            {
                return true;
            }
            return false;
        }
    }
}
