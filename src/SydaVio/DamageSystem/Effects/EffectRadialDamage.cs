/*
 * Deals repeated area damage around the effect's owner. Start reads the timeout, radius and target
 * tags from config, builds a Timer from the timeout and loads a named weapon through the owner's
 * WeaponManager. Each Update ticks the timer, and on a tick SendDamage hits every attackable
 * entity with a listed tag inside the radius.
 */
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities;
using SydaVio.Entities.Enemies;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectRadialDamage : DamageEffect
    {
        float damageTimeout;
        Weapon damageWeapon;

        float damageRadius;
        
        Timer timer;

        string[] tags;
        DamageProcessor damageProcessor;
        
        public EffectRadialDamage(string name)
            : base(name)
        {

        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);
            damageTimeout = GetFloat("damageTimeout");
            damageRadius = GetFloat("damageRadius");

           
            tags = GetStringArray("damageTags");
            
            timer = new Timer(damageTimeout);
            damageProcessor = effectProcessor.GetComponent<DamageProcessor>();
            damageWeapon = effectProcessor.GetComponent<WeaponManager>().LoadWeaponByName(GetString("damageWeapon"), GetString("weaponBank"));
        }

        public override bool Update()
        {
            // SendDamage runs only on frames where Tick returns true.
            if (timer.Tick(Time.deltaTime)){
                SendDamage();
            }

            return base.Update();
        }

        public void SendDamage()
        {
            GameEntity[] targets = RaycastHelper.GetEntitiesInRadiusByTypes(effectProcessor.transform.position, tags, damageRadius);

            for (int i = 0; i < targets.Length; i++)
            {
                if (InteractionHelper.IsAttackable(targets[i], null))
                {
                    // Each target gets its own block from the weapon, sent through the owner's
                    // DamageProcessor.
                    DamageBlock block = damageWeapon.GetDamageBlock(0, false);
                    damageProcessor.SendDamage( targets[i], block);
                }
            }
        }
    }
}
