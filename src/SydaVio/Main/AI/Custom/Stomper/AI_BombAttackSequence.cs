/*
 * Builds a bomb-spell attack as an ordered sequence. It acquires an enemy and selects the
 * "StomperSpell" weapon. It goes on only while BafHealth is false, then passes a reload gate using
 * bombSpellReload1. After that it moves to the target, waits a random prepare time, attacks and
 * waits a random cooldown. RequestInterrupt lets this sequence take over once the reload window
 * stored in the parent has passed.
 */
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
    public class AI_BombAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;
        private HealthComponent healthComponent;

        public AI_BombAttackSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            healthComponent = entity.GetComponent<HealthComponent>();
            // Order matters: each child runs only after the ones before it succeed. The timeout
            // delegates read whatever weapon WeaponManager reports as current when they are
            // called.
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, "StomperSpell"),
                new BTConditionalNode(entity, Condition),
                new AI_Reload(entity, entity.config.GetFloat("bombSpellReload1")),
                new AI_MoveToTarget(entity, true),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),

                new AI_AttackTarget(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };
            
            // Runs after childNodes is assigned, because the children read shared data such as
            // "target" through parent.storage.
            SetParentToChilds();
        }

        private bool Condition(GameEntity entity, BTNode node)
        {
            // The sequence continues only when BafHealth is false.
            return !healthComponent.BafHealth;
        }

        public override bool RequestInterrupt()
        {
            // Example: reloadTime 100, reloadTimeout 3, gameTime 103.5 gives 3.5 > 3, so it asks
            // to interrupt, provided BafHealth is false. At exactly 103, it does not.
            if (parent.storage["reloadTime"] != null && parent.storage["reloadTimeout"] != null && GameController.instance.gameTime - (float) parent.storage["reloadTime"] > (float) parent.storage["reloadTimeout"] && !healthComponent.BafHealth)
            {
                return true;
            }
            return false;
        }
        private float GetRandomPrepareTimeout()
        {
            // Float Random.Range between the weapon's configured bounds, which default to 0 and 1
            // seconds.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }
        
        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }
    }
}
