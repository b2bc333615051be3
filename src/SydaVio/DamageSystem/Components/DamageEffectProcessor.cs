/*
 * Keeps the damage effects running on one entity. It starts new effects or merges them into
 * running ones, advances them each frame, and relays damage stages and physics callbacks to them.
 * Effects come from AddEffect, or from CreateEffect followed by AddEffect, and are built from the
 * "class" entry of their "damageeffects" config section. UpdateEffects advances them from
 * OnUpdate, or from OnInactiveUpdate for effects flagged workInBackground, and drops each effect
 * whose Update returns true. Tags held in stopEffects pause matching effects without removing
 * them. DamageProcessor calls the Pass methods in pre-send, send, pre-receive and receive order as
 * a damage block moves from source to target.
 */
using System;
using System.Collections.Generic;
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Effects;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.DamageSystem.Components
{
	public class DamageEffectProcessor : BaseComponent
	{
        /// <summary>
        /// Effects in the order they were added. GetActiveEffects hands out this same list, so any
        /// outside change to it changes what gets updated.
        /// </summary>
        List<DamageEffect> activeEffects = new List<DamageEffect>();

        /// <summary>
        /// Tags that pause matching effects: a paused effect is neither updated nor able to finish
        /// until its tag is removed.
        /// </summary>
        List<string> stopEffects = new List<string>();

        /// <summary>
        /// Every effect not already stopped gets its Stop call before the lists are cleared. Unlike
        /// StopAllEffects, this also clears the paused tags.
        /// </summary>
        public override void OnReset()
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (!activeEffects[i].IsStopped())
                {
                    activeEffects[i].Stop();
                }
            }

            activeEffects.Clear();

            stopEffects.Clear();

            base.OnReset();
        }

        public void StopEffect(string tag)
        {
            stopEffects.Add(tag);
        }

        public void ResumeEffect(string tag)
        {
            // The list can hold the same tag more than once, and Remove drops one copy per call,
            // so a tag stopped twice needs two resumes.
            stopEffects.Remove(tag);
        }

        public List<DamageEffect> GetActiveEffects()
        {
            return activeEffects;
        }

        public DamageEffect CreateEffect(string name)
        {
            // Creates the effect from the "class" entry of its "damageeffects" section, passing
            // the effect name as the only constructor argument. The result is not registered, so
            // the caller must hand it to AddEffect.
            DamageEffect damageEffect = InstancingHelper.CreateInstanceByClasspath<DamageEffect>(ConfigDatabase.instance.GetSection("damageeffects", name).GetString("class"), new object[] { name });

            if (damageEffect != null)
            {
                return damageEffect;
            }
            else
            {
                // A failed creation is only logged; callers get null and must check for it.
                Debug.LogWarning("Can not load effect: " + name);
            }

            return null;
        }

        public DamageEffect AddEffect(string name)
        {
            // Same creation as CreateEffect, but a successful result goes straight through
            // AddEffect(DamageEffect), which may merge it into a running unique effect instead of
            // starting it.
            DamageEffect damageEffect = InstancingHelper.CreateInstanceByClasspath<DamageEffect>(ConfigDatabase.instance.GetSection("damageeffects", name).GetString("class"), new object[] { name });

            if (damageEffect != null)
            {
                AddEffect(damageEffect);

                return damageEffect;
            }
            else
            {
                Debug.LogWarning("Can not load effect: " + name);
            }

            return null;
        }

        /// <summary>
        /// Returns false when any active effect's IsClear accepts either the candidate's own name
        /// or any of its configured tags.
        /// </summary>
        public bool CanBeEnabled(string effectName)
        {
            // Tags are a comma list, and RemoveEmptyEntries drops blanks. "fire,,burn" gives
            // ["fire", "burn"], while a missing entry (default "") gives none and leaves only the
            // name check.
            string[] tags = ConfigDatabase.instance.GetSection("damageeffects", effectName).GetString("tags", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            foreach (DamageEffect e in activeEffects)
            {
                foreach (string name in tags)
                {
                    if (e.IsClear(name))
                    {
                        return false;
                    }
                }

                if (e.IsClear(effectName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Получает список тегов активных эффектов
        /// </summary>
        /// <returns></returns>
        public string[] GetTags()
        {
            // Duplicates are filtered with IndexOf, which keeps first-seen order. Effects tagged
            // ["fire", "dot"] and ["dot"] yield ["fire", "dot"]; null or empty tags are skipped.
            List<string> tags = new List<string>();

            for (int i = 0; i < activeEffects.Count; i++)
            {
                string[] atags = activeEffects[i].GetTags();

                //Добавляем теги, должен исключить одинаковые значения

                for (int j = 0; j < atags.Length; j++)
                {
                    string tag = atags[j];

                    if (!string.IsNullOrEmpty(tag))
                    {
                        if (tags.IndexOf(tag) < 0)
                        {
                            tags.Add(tag);
                        }
                    }
                }
            }

            return (tags.ToArray());
        }

        public void AddEffect(DamageEffect effect)
        {
            // Only the first active effect with the same name is considered for merging.
            DamageEffect HasEffect = null;

            for (int i = 0; i < activeEffects.Count; i++)
            { 
                if (activeEffects[i].GetName() == effect.GetName())
                {
                    HasEffect = activeEffects[i];

                    break;
                }
            }

            // A unique match absorbs the newcomer through Add, and the newcomer is then neither
            // started nor stored. Otherwise, including a non-unique match, the new effect is
            // started against this processor and appended, so two same-named non-unique effects
            // run side by side.
            if (HasEffect != null && HasEffect.unique)
			{
                HasEffect.Add(effect);
			}
			else
			{
                effect.Start(this);
                activeEffects.Add(effect);
            }
        }

        /// <summary>
        /// Matches by CheckTag rather than by name and removes only the first match. Returning
        /// right after RemoveAt keeps the loop index valid.
        /// </summary>
        public void RemoveEffect(string name)
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].CheckTag(name))
                {
                    if (!activeEffects[i].IsStopped())
                    {
                        activeEffects[i].Stop();
                    }
                    activeEffects.RemoveAt(i);

                    return;
                }
            }
        }

        /// <summary>
        /// Removes by reference; an effect that is not in the list is ignored.
        /// </summary>
        public void RemoveEffect(DamageEffect effect)
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i] == effect)
                {
                    if (!activeEffects[i].IsStopped())
                    {
                        activeEffects[i].Stop();
                    }

                    activeEffects.RemoveAt(i);

                    return; 
                }
            }
        }

        /// <summary>
        /// В неактивном состоянии игрок не выполняет обновление объекта, при этом сущность обрабатывает некоторые типы эффектов
        /// </summary>
        public void OnInactiveUpdate()
        {
            // Only effects flagged workInBackground advance here. An exception is logged and
            // swallowed, but it abandons the rest of the pass, so later effects miss this update
            // and finished effects found so far stay in the list.
            try
            {
                UpdateEffects(true);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + " - " + e.StackTrace);
            }
        }

        /// <summary>
        /// base.OnUpdate runs first. The same logging and pass-abandoning behaviour as
        /// OnInactiveUpdate applies, here to every effect.
        /// </summary>
        public override void OnUpdate()
		{
			base.OnUpdate();

			try
			{
                UpdateEffects();
			}
			catch(Exception e)
			{
                Debug.LogError(e.Message + " - " + e.StackTrace);
			}
		}

        void UpdateEffects(bool inactiveMode = false)
        {
            // Allocated only when some effect finishes, so frames where none finish create no
            // list.
            List<DamageEffect> epList = null;

            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (inactiveMode && !activeEffects[i].workInBackground)
                {
                    continue;
                }

                // An effect is paused if CheckTag accepts any tag in stopEffects.
                bool skipped = false;

                foreach (string p in stopEffects)
                {
                    if (activeEffects[i].CheckTag(p))
                    {
                        skipped = true;

                        break;
                    }
                }

                if (!skipped)
                {
                    // Update returning true means the effect is done. Finished effects are
                    // collected and removed after the loop, because removing inside this index
                    // loop would skip the effect that follows.
                    if (activeEffects[i].Update())
                    {
                        if (epList == null)
                        {
                            epList = new List<DamageEffect>();
                        }

                        epList.Add(activeEffects[i]);
                    }
                }
            }

            if (epList != null)
            {
                for (int i = 0; i < epList.Count; i++)
                {
                    // The IsStopped check keeps an effect that already stopped itself from getting
                    // a second Stop.
                    if (!epList[i].IsStopped())
                    {
                        epList[i].Stop();
                    }

                    activeEffects.Remove(epList[i]);
                }
            }
        }

        /// <summary>
        /// The Inactive variants reach only workInBackground effects. The send-side ones pass every
        /// damage, while the receive-side ones below also skip effects the damage ignores.
        /// </summary>
        public virtual void PassPreSendInactive(Damage damage)
		{
            //Передать всем активным эффектам состояние урона

            for (int i = 0; i < activeEffects.Count; i++)
			{
                if (activeEffects[i].workInBackground)
                {
                    activeEffects[i].PassPreSend(damage);
                }
            }
        }

        public virtual void PassSendInactive(Damage damage)
        {
            //Передать всем активным эффектам состояние урона

            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].workInBackground)
                {
                    activeEffects[i].PassSend(damage);
                }
            }
        }

        /// <summary>
        /// Effects marked through Damage.SetIgnoreTargetEffect, for example by
        /// InstantIgnoreTargetEffects during the send pass, are skipped in both receive stages.
        /// </summary>
        public virtual void PassPreReceiveInactive(Damage damage)
        {
            //Передать всем активным эффектам состояние урона
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].workInBackground)
                {
                    if (!damage.IsIgnoreTargetEffect(activeEffects[i]))
                    {
                        activeEffects[i].PassPreReceive(damage);
                    }
                }
            }
        }

        public virtual void PassReceiveInactive(Damage damage)
        {
            //Передать всем активным эффектам состояние урона
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].workInBackground)
                {
                    if (!damage.IsIgnoreTargetEffect(activeEffects[i]))
                    {
                        activeEffects[i].PassReceive(damage);
                    }
                }
            }
        }

        /// <summary>
        /// The send stages reach every active effect with no ignore check; only the receive stages
        /// consult IsIgnoreTargetEffect.
        /// </summary>
        public virtual void PassPreSend(Damage damage)
        {
            //Передать всем активным эффектам состояние урона

            for (int i = 0; i < activeEffects.Count; i++)
            {
                activeEffects[i].PassPreSend(damage);
            }
        }

        public virtual void PassSend(Damage damage)
        {
            //Передать всем активным эффектам состояние урона

            for (int i = 0; i < activeEffects.Count; i++)
            {
                activeEffects[i].PassSend(damage);
            }
        }

        public virtual void PassPreReceive(Damage damage)
        {
            //Передать всем активным эффектам состояние урона
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (!damage.IsIgnoreTargetEffect(activeEffects[i]))
                {
                    activeEffects[i].PassPreReceive(damage);
                }
            }
        }

        public virtual void PassReceive(Damage damage)
        {
            //Передать всем активным эффектам состояние урона
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (!damage.IsIgnoreTargetEffect(activeEffects[i]))
                {
                    activeEffects[i].PassReceive(damage);
                }
            }
        }

        /// <summary>
        /// With checkTag false, p must equal an effect's name exactly. With checkTag true, any
        /// effect whose CheckTag accepts p counts.
        /// </summary>
        public bool IsEffectActive(string p, bool checkTag = false)
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (checkTag)
                {
                    if (activeEffects[i].CheckTag(p))
                    {
                        return true;
                    }
                }
                else
                {
                    if (activeEffects[i].GetName() == p)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Forwarded to every active effect in list order.
        /// </summary>
        public virtual void OnTriggerEnter(Collider c)
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                activeEffects[i].OnTriggerEnter(c);
            }
        }

        public virtual void OnControllerColliderHit(ControllerColliderHit c)
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                activeEffects[i].OnControllerColliderHit(c);
            }
        }

        /// <summary>
        /// Adds the effect only when the entity has a MechMakerComponent and p is in
        /// "allow_weather" but not in "deny_weather". Deny wins when a name is in both lists, and
        /// without the component nothing happens.
        /// </summary>
        public void AddWeatherEffect(string p)
        {
            MechMakerComponent mechMakerComponent = this.Entity.GetComponent<MechMakerComponent>();

            if (mechMakerComponent != null)
            {
                string[] allow = mechMakerComponent.GetStringArray("allow_weather");

                if (Array.IndexOf(allow, p) > -1 )
                {
                    string[] deny = mechMakerComponent.GetStringArray("deny_weather");

                    if (Array.IndexOf(deny, p) < 0)
                    {
                        AddEffect(p);
                    }
                }
            }
        }

        /// <summary>
        /// Each effect with a different name is stopped if still running and then dropped. Each
        /// effect with exactly this name is kept, even a stopped one: [burn, slow, burn] with
        /// "burn" stops slow and leaves [burn, burn].
        /// </summary>
        public void StopAllEffectsExcluding(string effect)
        {
            List<DamageEffect> rEffect = new List<DamageEffect>();

            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].IsStopped() == false && activeEffects[i].GetName() != effect)
                {
                    activeEffects[i].Stop();
                }
                else if (activeEffects[i].GetName() == effect)
                {
                    rEffect.Add(activeEffects[i]);
                }
            }

            activeEffects.Clear();
            activeEffects.AddRange(rEffect);
        }

        /// <summary>
        /// Unlike OnReset, the paused tags in stopEffects survive this call.
        /// </summary>
        public void StopAllEffects()
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].IsStopped() == false)
                {
                    activeEffects[i].Stop();
                }
            }

            activeEffects.Clear();
        }

        /// <summary>
        /// Forwarded to every active effect.
        /// </summary>
        public void RefreshIcons()
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                activeEffects[i].RefreshIcons();
            }
        }
    }
}
