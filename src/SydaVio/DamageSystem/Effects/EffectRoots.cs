/*
 * Roots an entity in a pooled visual and, when released, can burst for area damage. Start sends
 * the configured message with the timeout and reads the legs config of the player's current mech
 * to pick an optional root weapon and the root prefab. It places the prefab at the entity and
 * restarts its animation and particles. Stop starts Release, which stops the particles, fires the
 * weapon from the root position if one was loaded, waits, and returns the pooled objects.
 */
using System.Collections;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectRoots : DamageEffect
    {

        GameObject rootGameObject;
        Animator animator;
        ParticleSystem[] particleSystems;
        bool isEnd;
        /// <summary>
        /// Set by the first Release so later calls return at once instead of releasing the pooled
        /// objects again.
        /// </summary>
        bool coroutineStarted = false; //ugly but fast

        Weapon weapon;
        public EffectRoots(string name)
            : base(name)
        {

        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            // DontRequireReceiver keeps SendMessage from raising an error when nothing on the
            // object handles the message.
            effectProcessor.SendMessage(GetString("message"), GetFloat("timeout"), SendMessageOptions.DontRequireReceiver);
            isEnd = false;

            SydaVio.Components.Character.MechMakerComponent mechMakerComponent = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<SydaVio.Components.Character.MechMakerComponent>();

            var legDetails = GameController.Service<Services.MechDetailService>().GetConfig(mechMakerComponent.MechType, mechMakerComponent.GetLegsDetail().sub_type, "Leg");
            // Legs without root_weapon leave weapon null, which skips the burst and damage in
            // Release.
            if (!string.IsNullOrEmpty(legDetails.GetString("root_weapon")))
            {
                weapon = effectProcessor.gameObject.LoadWeaponByName(legDetails.GetString("root_weapon"), "data/config/weapons/spells/");
            }
            // root_prefab falls back to BaseRoot.
            rootGameObject = GameController.instance.pooler.Fetch(legDetails.GetString("root_prefab", "BaseRoot"), true);
            
            // Parented under the camera's parent rather than the entity, so the root stays where
            // the entity stood when Start ran.
            rootGameObject.transform.parent = CameraEntity.current.transform.parent;
            rootGameObject.transform.position = effectProcessor.Entity.cachedTransform.position;
            animator = rootGameObject.GetComponentInChildren<Animator>();


            animator.CrossFadeIfExist("RootsStart", 0.1f);
            // Advancing the animator slightly applies the RootsStart crossfade at once.
            animator.Update(0.01f);

            // Class 0 scales by 1, and any other class scales by its own value, so class 2 doubles
            // the size. Release resets the scale to one before pooling, so sizes do not compound
            // on reuse.
            float coef = (effectProcessor.Entity as EnemyEntity).characterClass == 0 ? 1 : (effectProcessor.Entity as EnemyEntity).characterClass;

            rootGameObject.transform.localScale = rootGameObject.transform.localScale * coef;
            


            particleSystems = rootGameObject.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // Clear, a tiny Simulate and Play restart the pooled particles from a fresh state.
                particleSystems[i].Clear(true);
                particleSystems[i].Simulate(0.0001f, true, true);
                particleSystems[i].Play(true);
            }


            base.Start(effectProcessor);

        }

        public override void Stop()
        {
            GameController.instance.StartCoroutine(Release());
            base.Stop();
        }

        IEnumerator Release()
        {
            if (coroutineStarted) yield break;
            coroutineStarted = true;
            //для того чтобы остановить партиклы и позволить им закончиться
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Stop(true);
            }
           

            animator.CrossFadeIfExist("RootsEnd", 0.1f);
            ParticleSystem[] particleSystemsExp = null;
            GameObject rootExplotionGameObject = null;
            if (weapon != null)
            {
                var enemy = effectProcessor.Entity as EnemyEntity;
                if (enemy != null)
                {
                    // The prefab is picked by class, so class 0 fetches RootExplotionX1.
                    rootExplotionGameObject = GameController.instance.pooler.Fetch("RootExplotionX" + (enemy.characterClass + 1), true);
                    particleSystemsExp = rootExplotionGameObject.GetComponentsInChildren<ParticleSystem>();
                    rootExplotionGameObject.transform.position = rootGameObject.transform.position;
                }


                if (particleSystemsExp != null)
                {
                    for (int i = 0; i < particleSystemsExp.Length; i++)
                    {
                        particleSystemsExp[i].Clear(true);
                        particleSystemsExp[i].Simulate(0.0001f, true, true);
                        particleSystemsExp[i].Play(true);

                    }
                }

                DamageProcessor processor = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<DamageProcessor>();
                // Collects entities all around the root, 360 degrees, within the weapon's attack
                // range. Damage is then sent through the player's current character.
                GameEntity[] entities = SydaVio.Main.Helpers.DamageSenderHelper.GetRangedEntities(GameController.instance.playerEntity.GetCurrentCharacter(), rootGameObject.transform.position, Vector3.forward, 360f, 2f, weapon.GetAttackRange());

                for (int i = 0; i < entities.Length; i++)
                {
                    if (Helpers.InteractionHelper.IsAttackable(entities[i]))
                    {
                        processor.SendDamage(entities[i], weapon.GetDamageBlock());
                    }
                }
            }


            // Gives the burst two seconds, then stops its particles and waits one more second
            // before the pooled objects go back.
            yield return new WaitForSeconds(2f);

            if (weapon != null)
            {
                if (particleSystemsExp != null)
                {
                    for (int i = 0; i < particleSystemsExp.Length; i++)
                    {
                        particleSystemsExp[i].Stop(true);                    
                    }
                }

             
            }


            yield return new WaitForSeconds(1f);
            
            if (weapon != null)
            {
                if (rootExplotionGameObject != null)
                {
                    GameController.instance.pooler.Release(rootExplotionGameObject);
                }
            }
            // Undoes the class scaling from Start so the pooled prefab returns at unit scale.
            rootGameObject.transform.localScale = Vector3.one;
            GameController.instance.pooler.Release(rootGameObject);
            rootGameObject = null;
        }


        public override bool Update()
        {
            // isEnd latches the first time timeout drops under one second. The effect reports done
            // only when base.Update also returns true.
            if (!isEnd && timeout < 1f)
            {
                isEnd = true;
            }
            return base.Update() && isEnd;
        }

    }
}
