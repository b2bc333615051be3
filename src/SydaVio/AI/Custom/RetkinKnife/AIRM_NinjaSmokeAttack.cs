/*
 * Hides the entity in smoke and then reappears it next to its target. On start, the node plays the
 * configured animation, adds the damage effects, stops the mover and waits. A "smoke" animation
 * event does the hiding: it disables child objects on the Enemy layer, hides the health card,
 * clears the player's gamepad lock, marks the entity unattackable and moves it to IgnoreAllLayer.
 * After "timeout" seconds in smoke, it teleports to a walkable point around the target, undoes all
 * of that and succeeds. Stop applies the same restoration and records the reload start time and
 * length in the parent's storage.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.UI.InGame;
using UnityEngine;

namespace SydaVio.AI.Custom.RetkinKnife
{
    class AIRM_NinjaSmokeAttack : BTNode
    {
        private DamageEffectProcessor damageEffectProcessor;
        private WeaponManager weaponManager;
        private IMover mover;
        /// <summary>
        /// This holds the seconds spent in smoke, not a limit. The limit is the "timeout" config
        /// value.
        /// </summary>
        private float timeout;
        /// <summary>
        /// Stores the constructor's third argument. Stop hands it to the parent as "reloadTimeout".
        /// </summary>
        private float reload;
        private string[] effects;
        /// <summary>
        /// Becomes true only through the "smoke" event. Until then the running tick does nothing
        /// and simply waits for the animation.
        /// </summary>
        private bool inSmoke;
        private Animator animator;
        private int findIndexMax;

        public AIRM_NinjaSmokeAttack(GameEntity entity, string[] effects, float timeout) : base(entity, null)
        {
            animator = entity.GetComponent<Animator>();
            damageEffectProcessor = entity.GetComponent<DamageEffectProcessor>();
            this.effects = effects;
            this.reload = timeout;
            weaponManager = entity.GetComponent<WeaponManager>();
            mover = entity.GetComponent<IMover>();
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            GameEntity target = parent.storage["target"] as GameEntity;
            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    animator.CrossFadeIfExist(GetConfigString("animationName"));
                    inSmoke = false;
                    for (int i = 0; i < effects.Length; i++)
                    {
                        damageEffectProcessor.AddEffect(effects[i]);
                    }
                    findIndexMax = 50;
                    mover.Stop();
                    status = BTStatus.NODE_RUNNING;
                    break;
                case BTStatus.NODE_RUNNING:
                    if (inSmoke)
                    {
                        timeout += Time.deltaTime;
                        // Strictly greater than. With timeout 2 at 60 fps, the reappearance
                        // happens on the first tick where the accumulated time exceeds 2 seconds.
                        if (timeout > GetConfigFloat("timeout"))
                        {
                            Vector3 newPos = GetAvaliblePosition(target);
                            entity.cachedTransform.position = newPos;

                            // Every child is reactivated, not just the Enemy-layer children that
                            // were disabled when entering the smoke.
                            for (int i = 0; i < entity.cachedTransform.childCount; i++)
                            {
                                entity.cachedTransform.GetChild(i).gameObject.SetActive(true);
                            }

                            for (int i = 0; i < effects.Length; i++)
                            {
                                damageEffectProcessor.RemoveEffect(effects[i]);
                            }

                            GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank"), GetConfigStringArray("fx_effect"));
                            GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank"), GetConfigStringArray("fx_effect"));

                            ((entity as EnemyEntity).isAtackable) = true;
                            entity.gameObject.layer = LayerMask.NameToLayer("Enemy");

                            status = BTStatus.NODE_SUCCESS;
                            // Setting this to MaxValue keeps the timeout check true for any later
                            // ticks until the next "smoke" event resets it to 0.
                            timeout = float.MaxValue;
                            inSmoke = false;

                            entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_Smoke_Out");
                        }

                        // This runs on every tick in smoke, including the tick that ends it, so
                        // the entity faces the target horizontally as it reappears.
                        Vector3 toTarget = target.cachedTransform.position - entity.cachedTransform.position;
                        toTarget.y = 0;
                        toTarget.Normalize();

                        Quaternion q = Quaternion.LookRotation(toTarget);
                        entity.cachedTransform.rotation = q;
                    }
                    break;
            }
        }

        public override void OnEvent(object evdata)
        {
            string key = (string)evdata;
            if (key == "smoke")
            {
                // The elapsed count starts from this event, not from when the node started.
                inSmoke = true;
                timeout = 0;
                for (int i = 0; i < entity.cachedTransform.childCount; i++)
                {
                    Transform child = entity.cachedTransform.GetChild(i);
                    // Only children on the Enemy layer are hidden. Children on other layers stay
                    // visible.
                    if (child.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                    {
                        child.gameObject.SetActive(false);
                    }
                }

                GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank"), GetConfigStringArray("fx_effect"));
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank"), GetConfigStringArray("fx_effect"));

                GameController.Service<UIHealthCardManager>().HideCard(entity);
                GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.GamepadLockTarget>().SetTarget(null);

                (entity as EnemyEntity).isAtackable = false;
                entity.gameObject.layer = LayerMask.NameToLayer("IgnoreAllLayer");
                entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_Smoke_In");
            }

            base.OnEvent(evdata);
        }

        private Vector3 GetAvaliblePosition(GameEntity target)
        {
            // The first candidate is behind the target at the weapon's attack distance. The
            // candidates then go round in 30° steps, 12 in all.
            Vector3 dir = -target.cachedTransform.forward;
            Vector3[] points = new Vector3[12];
            for (int i = 0; i < points.Length; i++)
            {
                // With the target at the origin facing +z and attack distance 2, i = 0 gives
                // (0,0,-2) and i = 3 gives (-2,0,0).
                points[i] = target.cachedTransform.position + Quaternion.Euler(0, 30 * i, 0) * dir * weaponManager.GetCurrent().GetAttackDistance(0);
                var grid = Apex.WorldGeometry.GridManager.instance.GetGrid(new Vector3(points[i].x, 50, points[i].z));
                var cell = grid != null ? grid.GetCell(new Vector3(points[i].x, 50, points[i].z)) : null;
                // A point counts as usable only if the grid has a cell at it, that cell is
                // walkable for all attributes, and A* accepts it for this unit. The first usable
                // point wins.
                if (cell != null && cell.isWalkable(Apex.Common.AttributeMask.All) && Apex.PathFinding.PathingAStar.CheckWalkable(cell, entity.GetComponent<Apex.Units.UnitComponent>()))
                    return points[i];
            }
            // If no point qualifies, the entity reappears directly behind the target.
            return points[0];
        }

        public override void Stop()
        {
            // Records when and for how long the reload runs, in the parent's storage, so the
            // parent's reload check can use it. This happens whether the node finished or was
            // stopped early.
            parent.storage["reloadTime"] = GameController.instance.gameTime;
            parent.storage["reloadTimeout"] = reload;
            (entity as EnemyEntity).isAtackable = true;
            entity.gameObject.layer = LayerMask.NameToLayer("Enemy");
            for (int i = 0; i < entity.cachedTransform.childCount; i++)
            {
                entity.cachedTransform.GetChild(i).gameObject.SetActive(true);
            }
            for (int i = 0; i < effects.Length; i++)
            {
                damageEffectProcessor.RemoveEffect(effects[i]);
            }
        }
    }
}
