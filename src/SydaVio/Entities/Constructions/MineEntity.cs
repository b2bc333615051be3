/*
 * A placeable mine. A trigger or lethal damage calls Explode, which arms a countdown and tints the
 * materials red. OnUpdate runs the countdown, and _Explosion then damages each attackable entity
 * within the weapon's attack distance, raises quest and achievement events and destroys the mine.
 * isPlayerOwned decides who sets it off, who may pick it up and whether it can be targeted. The
 * flag is saved and can be forced off by the notPlayer config.
 */
#region

using SydaVio.Achievements;
using SydaVio.Components.Character;
using SydaVio.Components.Nature;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Profile;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

#endregion

namespace SydaVio.Entities.Constructions
{
    public class MineEntity : GameEntity, IAttackable, IInteractable, ITargetable
    {
        /// <summary>
        /// Saved with the mine; true unless the storage or config says otherwise.
        /// </summary>
        public bool isPlayerOwned = true;

        /// <summary>
        /// Seconds left until detonation; 0 means no countdown is running.
        /// </summary>
        private float explosionTimeout = 0;

		/// <summary>
		/// Keeps Explode from arming twice; OnReset clears it.
		/// </summary>
		bool isExploded;

        /// <summary>
        /// Material instances from every child renderer, cached in Awake so Activate can tint them.
        /// </summary>
        private Material[] materials;
        public override void Awake()
        {
            base.Awake(); 
            gameObject.AddComponent<DamageProcessor>();
            gameObject.AddComponent<DamageEffectProcessor>();
            var healthComponent = gameObject.AddComponent<HealthComponent>();
            gameObject.AddComponent<WeaponManager>();  

            var renderers = GetComponentsInChildren<Renderer>();

            materials = new Material[renderers.Length];

            for(int i = 0; i < renderers.Length;i++)
            {
                materials[i] = renderers[i].material;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (explosionTimeout > 0)
            {
                explosionTimeout -= Time.deltaTime;
                // Fires once, when the timer crosses zero; for example, the default 0.5 s set by
                // Explode elapses after about half a second of frames.
                if (explosionTimeout <= 0)
                {
                    _Explosion();
                }
            }
        }

        public void Activate(bool flag)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetColor("_TintColor", flag ? Color.red : Color.white);
            }
        }
        
		public void OnDamageReceive(DamageBlock block)
		{
			// Any hit with a positive summary damage is treated as lethal through a 10000-point
			// health decrease.
			if (block.GetSummaryResistanceDamage () > 0) {			
            	GetComponent<HealthComponent>().Decrease(10000);            
			}
		}

        public override void OnReset()
        {
            base.OnReset();
			isExploded = false;
        }

        public override void OnInteract()
        {            
            // Picking the mine up adds the item named by config "item" (falling back to the entity
            // name) to the inventory and removes the mine.
            GameController.Service<Extensions.Components.Inventory.InventoryService>().AddItem(config.GetString("item", name));
			EntityFactory.Destroy(this);
        }

        public void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
        {
			if (state == HealthComponent.HEALTH_STATE.STATE_DEATH)
            {
                Explode();
            }
        }

        /// <summary>
        /// Arms rather than detonates: the timer comes from config (default 0.5 s) and the tint
        /// turns red.
        /// </summary>
        private void Explode()
        {
			if (isExploded)
				return;
            isExploded = true;
            explosionTimeout = config.GetFloat("explosionTimeout", 0.5f);
            Activate(true);
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            // The configured weapon supplies the blast radius and the damage block used by
            // _Explosion.
            GetComponent<WeaponManager>().SetWeapon(config.GetString("defaultWeapon", ""));

			isPlayerOwned = storage.GetBool ("isPlayerOwned", true);

            // The notPlayer config overrides the saved ownership flag.
            if (config.GetString("notPlayer", "") == "true")
            {
                isPlayerOwned = false;
            }
            Activate(false);
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetBool("isPlayerOwned", isPlayerOwned);
        }

        private void _Explosion()
        {
            GameController.Service<AchievementService>().ProcessEvent("MINE_EXPLODED");

            var effectNames = config.GetStringArray("fx_explotion_effect");

            // Effects are attached only when the config lists some.
            if (effectNames != null && effectNames.Length > 0)
            {
                GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), effectNames);
                GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), effectNames);
            }
            
            CameraEntity.current.Shake();
            var damageProcessor = GetComponent<DamageProcessor>();
            var weapon = GetComponent<WeaponManager>().GetCurrent();

            // The blast radius is the current weapon's attack distance for index 0.
            var entities = RaycastHelper.GetEntitiesInRadius(transform.position, weapon.GetAttackDistance(0));

            foreach (var entity in entities)
            {
                if (entity != this && InteractionHelper.IsAttackable(entity))
                {
                    // The damage block is fetched inside the loop for each target; for
                    // player-owned mines, its source becomes the player's current character, and
                    // the mine position is attached as "epicenter".
                    var block = GetComponent<WeaponManager>().GetCurrent().GetDamageBlock(0, false);
                    if (isPlayerOwned)
                    {
                        block.sourceEntity = (GameController.instance.playerEntity.GetCurrentCharacter());
                    }
                    block.GetDamage(0).AddOption("epicenter", transform.position.GetString());
                    damageProcessor.SendDamage(entity, block, GameController.instance.playerEntity);

                    var tags = entity.GetTags();                    
                    var quest = GameController.Service<QuestSystem.QuestSystem> ();

                    // One quest event is raised per tag of the hit entity, paired with the mine's
                    // name.
                    foreach(var tag in tags)
                    {
						quest.ProcessEvent ("DAMAGE_ENTITY_WITH_MINE",new[] { name, tag});
                    }
                }
            }
            
            this.transform.AudioPostEvent("Play_mine_Explode_Start");
			EntityFactory.Destroy(this);            
        }

        public override void PreDestroy()
        {
            base.PreDestroy();
            GetComponent<DamageEffectProcessor>().StopAllEffects();
        }

        bool IAttackable.IsAttackable(GameEntity byEntity)
        {
            return isEnabled;
        }

        bool IInteractable.IsInteractable()
        {
            // The player can pick the mine up when the current character's class is below 1, or
            // with any class when the mine is player-owned.
            return isEnabled && (GameController.instance.playerEntity.GetCurrentCharacter().characterClass < 1 || isPlayerOwned);
        }

        string IInteractable.GetInteractLabel()
        {            
            return config.GetString("interactLabel", "");
        }

        public void OnTriggerEnter(Collider c)
        {
			// An armed mine ignores further triggers.
			if (isExploded)
				return;
            var entity = c.gameObject.GetGameEntity();
            if (entity != null)
            {
                // Player-owned mines go off for non-player characters. Other mines go off for
                // player characters of class above 0, and also for non-player characters when
                // isDamageEnemies is set.
                if (isPlayerOwned)
                {
                    if (!entity.CheckType("Player") && entity.CheckType("Character"))
                    {
                        Explode();
                    }
                }
                else
                {
                    if (entity.CheckType("Player") && entity.config.GetInt("characterClass") > 0)
                    {
						Explode();
                    }
                    if (config.GetBool("isDamageEnemies", false)) {
						if (!entity.CheckType("Player") && entity.CheckType("Character"))
						{
							Explode();
						}
                    }
                }
            }
        }

        bool ITargetable.IsTargetable(GameEntity byEntity)
        {
            // Only mines not owned by the player can be targeted.
            return isEnabled && !isPlayerOwned;
        }
    }
}
