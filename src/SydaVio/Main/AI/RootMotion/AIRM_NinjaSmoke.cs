/*
 * Node for a smoke vanish. On entry it plays the configured animation, applies the listed damage
 * effects, stops the mover, and waits for the animation's "smoke" event. That event hides the
 * entity and starts a timer. Once "timeout" has passed, the entity reappears at a random walkable
 * point around the target, facing it, and the node succeeds. Stop writes the cooldown into the
 * parent storage and restores the layer, child objects, effects and the attackable flag, whatever
 * state the node was in.
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using SydaVio.DamageSystem.Components;
using SydaVio.UI.InGame;
using UnityEngine;
using Apex.Services;
using Apex.WorldGeometry;
using SydaVio.Components.Character;
using Apex.Common;
using SydaVio.Entities.Enemies;
using SydaVio.Main.Interfaces;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_NinjaSmoke : BTNode
    {
        DamageEffectProcessor damageEffectProcessor;
        
        /// <summary>
        /// Seconds spent hidden, counted from the smoke event. It is set to float.MaxValue after
        /// the entity reappears.
        /// </summary>
        float timeout;
        /// <summary>
        /// The cooldown given to the constructor. It is only used by Stop, which stores it as
        /// "reloadTimeout".
        /// </summary>
        float reload;
        
        /// <summary>
        /// Damage effect names. They are added on entry and removed on reappearing and again in
        /// Stop.
        /// </summary>
        string[] effects;
        
        /// <summary>
        /// Set by the "smoke" event. Until then, running visits return at once without advancing
        /// the timer.
        /// </summary>
        bool inSmoke;
        
        Animator animator;
        
        /// <summary>
        /// Remaining attempts for GetAvaliblePosition. It is reset to 50 on entry, and each
        /// recursive try uses one.
        /// </summary>
        int findIndexMax;

        IMover mover;

        public AIRM_NinjaSmoke(GameEntity entity, string[] effects, float timeout):base(entity)
        {
            animator = entity.GetComponent<Animator>();
            damageEffectProcessor = entity.GetComponent<DamageEffectProcessor>();
            this.effects = effects;
            reload = timeout;

            mover = entity.GetComponent<IMover>();
        }
        
        public override bool CanInterrupt()
        {
            return false;
        }

        public override void Visit()
        {
            if(!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            GameEntity target = parent.storage["target"] as GameEntity;
            if(target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            switch(status)
            {
                case BTStatus.NODE_READY:
                    animator.PlayIfExist("AttackLayerDefault", -1, 0f);
                    animator.CrossFadeIfExist(GetConfigString("animationName",null), 0, 0);
                    inSmoke = false;
                    for(int i = 0; i<effects.Length; i++)
                    {
                        damageEffectProcessor.AddEffect(effects[i]);
                    }
                    // Allows up to 50 random candidates before the position search gives up.
                    findIndexMax = 50;
                    mover.Stop();
                    status = BTStatus.NODE_RUNNING;
                    break;
                case BTStatus.NODE_RUNNING:
                    if(!inSmoke)
                    {
                        return;
                    }
                    // The timer adds frame time, so a "timeout" of 2 keeps the entity hidden for
                    // just over two seconds after the event.
                    timeout += Time.deltaTime;
                    if(timeout>GetConfigFloat("timeout",0))
                    {
                        // Returns the current position if no walkable spot turns up within the
                        // remaining attempts.
                        Vector3 pos = GetAvaliblePosition(target);
                        
                        Vector3 dir = target.cachedTransform.position-pos;
                        dir.y = 0;
                        dir.Normalize();
                        Quaternion rot = Quaternion.LookRotation(dir);
                        
                        entity.cachedTransform.rotation = rot;
                        entity.cachedTransform.position = pos;
                        // Re-enables every child, including those that were not on the Enemy layer
                        // and so were never hidden.
                        for(int i = 0; i<entity.cachedTransform.childCount; i++)
                        {
                            entity.cachedTransform.GetChild(i).gameObject.SetActive(true);
                        }
                        for(int i = 0; i<effects.Length; i++)
                        {
                            damageEffectProcessor.RemoveEffect(effects[i]);
                        }
                        // The same attach-then-detach pair of "fx_effect" entries that the smoke
                        // event plays.
                        GameController.Service<FXService>().AttachEffects(entity.gameObject,  entity.config.GetString("fxBank",""), GetConfigStringArray("fx_effect"));
                        GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank",""), GetConfigStringArray("fx_effect"));
                      
                        (entity as EnemyEntity).EnableConstantFxEffects();
                        (entity as EnemyEntity).isAtackable = true;
                        status = BTStatus.NODE_SUCCESS;
                        timeout = float.MaxValue;
                        inSmoke = false;
                        entity.cachedTransform.AudioPostEvent("Play_"+entity.GetSoundKey() +"_Smoke_Out");
                    }
					
                    break;
            }
        }
        
        public override void OnEvent(object evdata)
        {
            string data = (string)evdata;
            
            if(data == "smoke")
            {
                inSmoke = true;
                timeout = 0;
                // The layer moved to IgnoreAllLayer here is restored only in Stop, not when the
                // entity reappears.
                entity.gameObject.layer = LayerMask.NameToLayer("IgnoreAllLayer"); 
                (entity as EnemyEntity).DisableConstantFxEffects();                                    
                GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank",""), GetConfigStringArray("fx_effect"));
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank",""), GetConfigStringArray("fx_effect"));
                for(int i = 0; i<entity.cachedTransform.childCount; i++)
                {
                    Transform item = entity.cachedTransform.GetChild(i);
                    // Only children on the Enemy layer are switched off.
                    if(item.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                        item.gameObject.SetActive(false);
                }
                GameController.Service<UIHealthCardManager>().HideCard(entity);
                // Clears the player's gamepad lock target so it no longer points at the hidden
                // entity.
                GameController.instance.playerEntity.GetComponent<GamepadLockTarget>().SetTarget(null);
				(entity as EnemyEntity).isAtackable = false;
                entity.cachedTransform.AudioPostEvent(entity.name + "_InvisibleNode");
                entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_Smoke_In");
            }
            
            base.OnEvent(evdata);
        }

        protected virtual Vector3 GetAvaliblePosition(GameEntity target)
        {
            // Each call uses one attempt. The yaw is drawn from -360 to 360 around the target's
            // forward. The radius lies between "minDistance" and "maxDistance", which both default
            // to 0; with the defaults, the candidate is the target's own position.
            findIndexMax--;
            Quaternion randomRotation = Quaternion.Euler(
                0,
                UnityEngine.Random.Range(-360, 360),
                0);
            var shotDirection = randomRotation * target.cachedTransform.forward;

            float distance = (UnityEngine.Random.Range(GetConfigFloat("minDistance", 0), GetConfigFloat("maxDistance", 0)));
            Vector3 dist = target.cachedTransform.position + shotDirection.normalized*distance;

            // The grid and cell are sampled at height 50 above the candidate's x and z. The
            // candidate is accepted only if its cell is walkable and Apex's A* check accepts it
            // for this unit.
            var grid = GridManager.instance.GetGrid(new Vector3(dist.x, 50, dist.z));
            var cell = grid != null ? grid.GetCell(new Vector3(dist.x, 50, dist.z)) : null;

            if (cell != null && cell.isWalkable(AttributeMask.All) && Apex.PathFinding.PathingAStar.CheckWalkable(cell, entity.GetComponent<Apex.Units.UnitComponent>()))
            {
                return dist;
            }
            else
            {
                // Starting from 50, the recursion goes at most 50 calls deep before falling back.
                if(findIndexMax>0)
                {
                    return GetAvaliblePosition(target);
                }
                else
                {
                    return entity.cachedTransform.position;
                }
            }
        }
        
        public override void Stop()
        {
            // Records the end time from gameTime and the cooldown in the parent storage under
            // "reloadTime" and "reloadTimeout".
            parent.storage["reloadTime"] = GameController.instance.gameTime;
            parent.storage["reloadTimeout"] = reload;
            (entity as EnemyEntity).isAtackable = true;
            entity.gameObject.layer = LayerMask.NameToLayer("Enemy");
            // Children and constant effects are restored only if Stop arrives while the entity is
            // still hidden.
            if(inSmoke)
            {
                for(int i = 0; i<entity.cachedTransform.childCount; i++)
                {
                    entity.cachedTransform.GetChild(i).gameObject.SetActive(true);
                }
                (entity as EnemyEntity).EnableConstantFxEffects();
                inSmoke = false;
            }
            for(int i = 0; i<effects.Length; i++)
            {
                damageEffectProcessor.RemoveEffect(effects[i]);
            }        
        }
    }
}
