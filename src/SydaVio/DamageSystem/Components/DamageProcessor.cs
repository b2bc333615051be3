/*
 * Moves a damage block from a sending entity to a receiving one and runs every effect stage on the
 * way. SendDamage adds default effects and runs the pre-send passes on the block and on the
 * sender's DamageEffectProcessor. It then rolls effect chances, runs the send passes, lets
 * LevelService evaluate each value and calls the target's ReceiveDamage. ReceiveDamage runs the
 * pre-receive and receive passes, turns each enabled hang effect into a lasting effect on the
 * target and plays a hit sound. A proxyProcessor, when set, takes over both calls.
 */
using System.Text;
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Effects;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.DamageSystem.Components
{
    public class DamageProcessor : BaseComponent
    {
        /// <summary>
        /// When set, SendDamage and ReceiveDamage forward to this processor and do nothing
        /// themselves. SendDamage does not pass overrideSource on, so the proxy evaluates with its
        /// own Entity.
        /// </summary>
        public DamageProcessor proxyProcessor = null;

        /// <summary>
        /// The "hit" check runs before the pushleft and pushright conversion, so a damage carrying
        /// only "pushleft" can still gain "hit".
        /// </summary>
        void ProcessDefaultEffects(Damage damage)
        {
            //Создаем эффекты по умолчанию
            damage.AddInstantEffectOnce("critical");

            //Обработка
            if (!damage.IsContainHangEffect("push"))
            {
                // A source with a higher damageClass than its target adds "hit": classes 3 against
                // 2 add it, equal classes add nothing. A "push" already present suppresses this.
                if (damage.parentBlock.GetSourceEntity().config.GetInt("damageClass") > damage.parentBlock.GetTargetEntity().config.GetInt("damageClass"))
                {
                    damage.AddHangEffectOnce("hit");
                }
            }

            if (damage.IsContainHangEffect("pushleft"))
            {
                // Side pushes become a plain "push" with a directionangle option of 90 for left
                // and -90 for right. If both are present, both options are added, with right added
                // last.
                damage.ToggleHangEffect("pushleft", false);

                damage.AddHangEffectOnce("push");

                damage.AddOption("directionangle", "90");
            }

            if (damage.IsContainHangEffect("pushright"))
            {
                damage.ToggleHangEffect("pushright", false);

                damage.AddHangEffectOnce("push");

                damage.AddOption("directionangle", "-90");
            }
        }

        public void SendDamage(GameEntity target, DamageBlock damageBlock, GameEntity overrideSource = null)
        {
            if (proxyProcessor != null)
            {
                proxyProcessor.SendDamage(target, damageBlock);

                return;
            }

            

            // The block carries its target from here on, before any pass runs.
            damageBlock.targetEntity = target;

            damageBlock.PassDamageFactor();

            DamageEffectProcessor proc = this.GetComponent<DamageEffectProcessor>();


            // Default effects are added before PassPreSend, so the pre-send passes already see
            // "critical", "hit" and the converted pushes. Damages flagged ignorePasses skip this
            // and every other guarded per-damage step below.
            for (int i = 0; i < damageBlock.GetDamageCount(); i++)
            {
                if (damageBlock.GetDamage(i).ignorePasses == false)
                {
                    ProcessDefaultEffects(damageBlock.GetDamage(i));
                }
            }

            // Block-level pre-send runs before the sender's effects. In the send stage below the
            // order flips: effects run first and the block runs last.
            damageBlock.PassPreSend();

            if (proc != null)
            {
                for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                {
                    if (damageBlock.GetDamage(i).ignorePasses == false)
                    {
                        proc.PassPreSend(damageBlock.GetDamage(i));

                        // When the sender is a CharacterEntity, the player entity's background
                        // handling also receives each damage.
                        if (proc.Entity is CharacterEntity)
                        {
                            GameController.instance.playerEntity.PassPreSendInactive(damageBlock.GetDamage(i));
                        }
                    }
                }
            }

            // Effect chances are not rolled for a CharacterEntity sender while RageCollector
            // reports overdrive.
            if (Entity is CharacterEntity && Core.GameController.Service<RageCollector>().IsOverdrive())
            {
                //Не применяем, так как OverDrive не имеет эфекта
            }
            else
            {
                damageBlock.PassEffectChancing();
            }

            // Only the first damage is checked, so the block must hold at least one damage. A push
            // or a hit counts as off when it is disabled or was never added.
            bool pushDisabled = (damageBlock.GetDamage(0).IsEffectDisabled("push") || !damageBlock.GetDamage(0).IsContainHangEffect("push"));

            bool hitDisabled = (damageBlock.GetDamage(0).IsEffectDisabled("hit") || !damageBlock.GetDamage(0).IsContainHangEffect("hit"));

            // With neither push nor hit present, a player or EnemyEntity source gets "hitminimal"
            // on the first damage; other sources get nothing.
            if (hitDisabled && pushDisabled)
            {
                if (damageBlock.GetDamage(0).parentBlock.sourceEntity.gameObject.IsPlayer())
                {
                    damageBlock.GetDamage(0).ToggleHangEffect("hitminimal", true);
                }
                else if (damageBlock.GetDamage(0).parentBlock.sourceEntity is EnemyEntity)
                {
                    damageBlock.GetDamage(0).ToggleHangEffect("hitminimal", true);
                }
            }

            if (proc != null)
            {
                for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                {
                    if (damageBlock.GetDamage(i).ignorePasses == false)
                    {
                        proc.PassSend(damageBlock.GetDamage(i));

                        if (proc.Entity is CharacterEntity)
                        {
                            GameController.instance.playerEntity.PassSendInactive(damageBlock.GetDamage(i));
                        }
                    }
                }
            }

            damageBlock.PassSend();

            //Отправляем урон на уровень для обработки
            for (int i = 0; i < damageBlock.GetDamageCount(); i++)
            {
                // LevelService rescales each value, using overrideSource in place of this Entity
                // when one is given.
                if (damageBlock.GetDamage(i).ignorePasses == false)
                {
                    if (overrideSource != null)
                    {
                        damageBlock.GetDamage(i).SetDamageValue(GameController.Service<LevelService>().EvaluateSendDamage(overrideSource, target, damageBlock.GetDamage(i).damageValue));
                    }
                    else
                    {
                        damageBlock.GetDamage(i).SetDamageValue(GameController.Service<LevelService>().EvaluateSendDamage(this.Entity, target, damageBlock.GetDamage(i).damageValue));
                    }
                }
            }

            DamageProcessor processor = target.GetComponent<DamageProcessor>();

            // God mode multiplies by 1000 after level evaluation for CharacterEntity sources. It
            // applies to every damage, including ignorePasses ones, so 12 becomes 12000.
            if (PlayerEntity.isGodModDamage)
            {
                if (damageBlock.sourceEntity is CharacterEntity)
                {
                    for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                    {
                        Damage damage = damageBlock.GetDamage(i);

                        damage.damageValue *= 1000;
                    }
                }
            }

            //Отправляем на прием урона целевой сущности
            if (processor != null)
            {
                // Without a DamageProcessor on the target the block is never received, and no
                // impact effects or OnDamageSended message follow.
                processor.ReceiveDamage(damageBlock);

                //Получилось
                string effectResource = damageBlock.sourceWeapon.config.GetString("damageFx");

                // damageFx is read both as a single string and as an array, and both may show an
                // effect. The array entry is chosen by the weapon's punchIndex.
                string[] effectResources = damageBlock.sourceWeapon.config.GetStringArray("damageFx");

                if (!string.IsNullOrEmpty(effectResource))
                {
                    DamageSenderHelper.ShowDamageEffect(effectResource, damageBlock.sourceEntity, damageBlock.targetEntity); 
                }

                // The array is used only when punchIndex falls inside it: a three-entry array with
                // punchIndex 3 shows nothing from it.
                if (effectResources != null && effectResources.Length > 0 && effectResources.Length > damageBlock.GetSourceWeapon().punchIndex)
                {
                    DamageSenderHelper.ShowDamageEffect(
                        effectResources[damageBlock.GetSourceWeapon().punchIndex],
                        damageBlock.sourceEntity, 
                        damageBlock.targetEntity);
                }

                // Sent to this GameObject after the target has handled the block;
                // DontRequireReceiver lets it go unhandled without error.
                gameObject.SendMessage("OnDamageSended", damageBlock, SendMessageOptions.DontRequireReceiver);
            }


        }

        /// <summary>
        /// Expects the target already set and the values already evaluated by the sender's
        /// SendDamage.
        /// </summary>
        public void ReceiveDamage(DamageBlock damageBlock)
        {
            if (proxyProcessor != null)
            {
                proxyProcessor.ReceiveDamage(damageBlock);

                return;
            }

            DamageEffectProcessor proc = this.GetComponent<DamageEffectProcessor>();

            // Components on this GameObject see the block before any receive pass runs.
            gameObject.SendMessage("PrepareReceivedDamage", damageBlock, SendMessageOptions.DontRequireReceiver);
            //Проверяем эффекты, возможно есть компонент неуязвимости
            if (proc != null)
            {
                // Block-level pre-receive and receive run only when the target has a
                // DamageEffectProcessor. The block goes first in pre-receive and last in receive.
                damageBlock.PassPreReceive();

                for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                {
                    if (damageBlock.GetDamage(i).ignorePasses == false)
                    {
                        proc.PassPreReceive(damageBlock.GetDamage(i));

                        if (proc.Entity is CharacterEntity)
                        {
                            GameController.instance.playerEntity.PassPreReceiveInactive(damageBlock.GetDamage(i));
                        }
                    }
                }
            }

            if (proc != null)
            {
                for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                {
                    if (damageBlock.GetDamage(i).ignorePasses == false)
                    {
                        proc.PassReceive(damageBlock.GetDamage(i));

                        if (proc.Entity is CharacterEntity)
                        {
                            GameController.instance.playerEntity.PassReceiveInactive(damageBlock.GetDamage(i));
                        }
                    }
                }

                damageBlock.PassReceive();
            }

            //Создаем длительный эффект урона
            if (proc != null)
            {
                for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                {
                    if (damageBlock.GetDamage(i).ignorePasses == false)
                    {
                        Damage d = damageBlock.GetDamage(i);

                        // Each hang effect that is not disabled becomes a new effect bound to this
                        // block and added to the target. A unique effect of the same name absorbs
                        // it instead of starting a second copy, and any floatLabel it has is added
                        // to the damage.
                        foreach (string hangEffect in d.hangEffects)
                        {
                            if (!d.IsEffectDisabled(hangEffect))
                            {
                                DamageEffect effect = proc.CreateEffect(hangEffect);

                                if (effect != null)
                                {
                                    effect.SetDamageBlock(damageBlock);

                                    proc.AddEffect(effect);

                                    if (!string.IsNullOrEmpty(effect.floatLabel))
                                    {
                                        d.AddFloatLabel(effect.floatLabel);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Применяем эффекты к себе

            gameObject.SendMessage("OnDamageReceive", damageBlock, SendMessageOptions.DontRequireReceiver);

            //Звуки получения удара
            if (damageBlock.isEffectDamage == false)
            {
                // Blocks flagged isEffectDamage make no hit sound. Otherwise one sound plays if
                // any damage has resistance damage above 0, and the break limits it to one per
                // block.
                for (int i = 0; i < damageBlock.GetDamageCount(); i++)
                {
                    if (damageBlock.GetDamage(i).GetResistanceDamage() > 0)
                    {
                        // The event name embeds the entity's sound key; a key "wolf" gives
                        // "Play_wolf_GetHit".
                        Entity.cachedTransform.AudioPostEvent("Play_" + Entity.GetSoundKey() + "_GetHit");

                        break;
                    }
                }
            }
        }
    }
}
