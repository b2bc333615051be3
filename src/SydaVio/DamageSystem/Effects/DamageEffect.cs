/*
 * Runs timed status effects that a DamageEffectProcessor keeps on an entity, plus four concrete
 * kinds: one changes resistance on outgoing damage, one reflects part of received damage, one runs
 * a group of child effects, and one deals damage over time. Settings come from the "damageeffects"
 * config section named after the effect, and most lookups can be overridden by a "<name>_<key>"
 * entry in the source weapon's config. As EffectGroup shows, callers call SetDamageBlock, then
 * Start, then Update every frame until it returns true, and then Stop. The Pass* hooks run as
 * damage is sent or received. Start and Stop are paired: Stop resumes, reverses or detaches what
 * Start paused, started or attached.
 */
namespace SydaVio.DamageSystem.Effects
{
    using SydaVio.Components.Character;
    using SydaVio.Core;
    using SydaVio.DamageSystem.Components;
    using SydaVio.Entities.Player;
    using SydaVio.Extensions;
    using SydaVio.Helpers;
    using SydaVio.Main.Services;
    using SydaVio.Services;
    using SydaVio.UI.InGame;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Base for the effect classes below. Overrides of Start, Update and Stop call the base version
    /// so that clearing, timeout, visuals and event listeners stay in step.
    /// </summary>
    public abstract class DamageEffect
    {
        /// <summary>
        /// Body part names in the same order as the head, body, hands and legs details read from
        /// MechMakerComponent in the mech branches. Each name is both the part key given to
        /// MechDetailService and the tag passed to the shader effect calls.
        /// </summary>
        public static readonly string[] bodyTypes = new string[] { "Head", "Body", "Hand", "Leg" };
        protected DamageEffectProcessor effectProcessor;
        protected string name;
        protected DamageBlock damageBlock;
        /// <summary>
        /// Countdown to the next OnApplyClear. It starts at zero, so the first Update clears at
        /// once, and later clears run every clearCheckTimeoutMax seconds.
        /// </summary>
        private float clearCheckTimeout;
        /// <summary>
        /// Names of effects that this one removes from the processor while it is active and
        /// switches off on incoming damage in PassPreReceive.
        /// </summary>
        protected string[] clearEffects;
        protected GameObject fxGameObject;
        public string floatLabel;
        public string blockLabel;
        public bool workInBackground = false;
        /// <summary>
        /// Remaining lifetime in seconds. A value at or below zero means Update never reports
        /// expiry. Start replaces the default with the configured timeout times its multiplier.
        /// </summary>
        public float timeout = -1f;
        /// <summary>
        /// Start sets this to true when the config has force_unique "true"; the default is already
        /// true.
        /// </summary>
        public bool unique = true;
        private float clearCheckTimeoutMax = 0.2f;
        protected bool isStopped = false;

        /// <summary>
        /// Reads the clear list and both labels at construction, before any damage block is set, so
        /// these three values never take a per-weapon override. floatLabel is passed through T._,
        /// while blockLabel is stored as written.
        /// </summary>
        public DamageEffect(string name)
        {
            this.name = name;

            this.clearEffects = ConfigDatabase.instance.GetSection("damageeffects", name).GetStringArray("clearEffect");
            this.floatLabel = T._(ConfigDatabase.instance.GetSection("damageeffects", name).GetString("floatLabel", ""));
            this.blockLabel = ConfigDatabase.instance.GetSection("damageeffects", name).GetString("blockLabel", "");
        }

        /// <summary>
        /// Called once per frame. Returns true only on the frame the timeout reaches zero, which
        /// tells the owner to stop and drop the effect, as EffectGroup does with its children.
        /// Example: a timeout of 0.5 at 60 fps expires after about 30 calls.
        /// </summary>
        public virtual bool Update()
        {
            this.clearCheckTimeout -= Time.deltaTime;
            if (this.clearCheckTimeout < 0f)
            {
                // Reapplying the clear list every 0.2 s also removes matching effects that were
                // added after this one started.
                this.clearCheckTimeout = this.clearCheckTimeoutMax;
                this.OnApplyClear();
            }
            if (this.timeout > 0f)
            {
                this.timeout -= Time.deltaTime;
                if (this.timeout <= 0f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Call SetDamageBlock first if weapon overrides and source multipliers should apply,
        /// because GetFloat, GetString and GetValueMultiplier read the block. Without a block, only
        /// the effect's own config is used.
        /// </summary>
        public virtual void Start(DamageEffectProcessor effectProcessor)
        {
            if (this.GetString("force_unique", "") == "true")
            {
                this.unique = true;
            }

            // The processor must be stored before the calls below, because RefreshIcons,
            // OnStartEffect and the event handlers all read it.
            this.effectProcessor = effectProcessor;
            // The configured timeout is scaled by the source's multiplier: timeout 4 with a
            // multiplier of 1.25 gives 5 s. The default of -1 keeps the effect alive until it is
            // stopped, as long as the multiplier stays positive.
            this.timeout = (this.GetValueMultiplier("timeout", 1f) * this.GetFloat("timeout", -1f));

            var fxPath = this.GetString("fx", "");
            if (!string.IsNullOrEmpty(fxPath))
            {
                // The FX is attached at the processor's origin and scaled up by two. The reference
                // is kept so that Stop can end it.
                this.fxGameObject = FXManager.current.AttachFX(fxPath, effectProcessor.transform, Vector3.zero, -1f, new Quaternion());
                this.fxGameObject.transform.localScale = Vector3.one * 2f;
            }

            // Comma-separated effect names that are paused on the processor while this effect
            // lives, with empty entries dropped. Stop resumes the same list.
            var stopList = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("stopList", "");
            if (!string.IsNullOrEmpty(stopList))
            {
                var arr = stopList.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < arr.Length; i++)
                {
                    effectProcessor.StopEffect(arr[i]);
                }
            }

            this.RefreshIcons();

            this.OnStartEffect();
            // Each Start attaches these two handlers and Stop detaches them. An effect that is
            // started but never stopped keeps reacting to character selection.
            GlobalEvents.AttachToEvent(CharacterEntity.ON_SELECT_CHARACTER, this.OnSelectCharacter);
            GlobalEvents.AttachToEvent(CharacterEntity.ON_DESELECT_CHARACTER, this.OnDeselectCharacter);

            var startSoundKey = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("startSoundKey", "");
            if (!string.IsNullOrEmpty(startSoundKey))
            {
                effectProcessor.transform.AudioPostEvent(startSoundKey);
            }
        }

        public virtual bool IsStopped()
        {
            return this.isStopped;
        }

        /// <summary>
        /// Reverses Start: ends the FX, resumes paused effects, removes the health-card icon,
        /// restores shaders, detaches listeners and plays the stop sound. isStopped is set before
        /// any of this runs.
        /// </summary>
        public virtual void Stop()
        {
            this.isStopped = true;

            if (this.fxGameObject != null)
            {
                // Passes 1 to the FXPoolable's Stop. Clearing the field makes a second Stop skip
                // this block.
                this.fxGameObject.GetComponent<SydaVio.Components.FX.FXPoolable>().Stop(1f);
                this.fxGameObject = null;
            }
            
            var stopList = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("stopList", "");
            if (!string.IsNullOrEmpty(stopList))
            {
                var arr = stopList.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < arr.Length; i++)
                {
                    this.effectProcessor.ResumeEffect(arr[i]);
                }
            }

            // The icon is removed whether or not RefreshIcons added one.
            GameController.Service<UIHealthCardManager>().RemoveEffect(this.name, this.effectProcessor.Entity);
            this.OnStopEffect();
            GlobalEvents.DetachFromEvent(CharacterEntity.ON_SELECT_CHARACTER, this.OnSelectCharacter);
            GlobalEvents.DetachFromEvent(CharacterEntity.ON_DESELECT_CHARACTER, this.OnDeselectCharacter);

            var stopSoundKey = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("stopSoundKey", "");
            if (!string.IsNullOrEmpty(stopSoundKey))
            {
                effectProcessor.transform.AudioPostEvent(stopSoundKey);
            }
        }

        public string GetName() { return this.name; }

        /// <summary>
        /// Tags come only from the effect's own section, with no weapon override. A missing key
        /// gives an empty array.
        /// </summary>
        public string[] GetTags()
        {
            var tags = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("tags", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            return tags;
        }

        /// <summary>
        /// Matches on the effect's own name, on the "*" wildcard, or on any configured tag. For
        /// example, an effect named burn with tags "fire,dot" matches "burn", "fire", "dot" and
        /// "*". The comparison is exact and case-sensitive.
        /// </summary>
        public bool CheckTag(string tag)
        {
            if (this.name == tag || tag == "*")
            {
                return true;
            }

            var tags = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("tags", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var tag2 in tags)
            {
                if (tag2 == tag)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsClear(string effect)
        {
            return System.Array.IndexOf<string>(this.clearEffects, effect) > -1;
        }

        /// <summary>
        /// Removes each listed effect from the processor by name. Update drives this on its 0.2 s
        /// interval.
        /// </summary>
        public void OnApplyClear()
        {
            foreach (var effectName in this.clearEffects)
            {
                effectProcessor.RemoveEffect(effectName);
            }
        }

        /// <summary>
        /// Hook for damage this entity is about to send. The base versions of the four Pass hooks
        /// do nothing except PassPreReceive.
        /// </summary>
        public virtual void PassPreSend(Damage damage)
        {

        }

        public virtual void PassSend(Damage damage)
        {

        }

        /// <summary>
        /// Complements OnApplyClear: that method removes effects already on the target, while this
        /// one switches the same names off on damage arriving now.
        /// </summary>
        public virtual void PassPreReceive(Damage damage)
        {
            foreach (var effectName in this.clearEffects)
            {
                damage.ToggleHangEffect(effectName, false);
            }
        }

        public virtual void PassReceive(Damage damage)
        {

        }

        /// <summary>
        /// Merges another instance into this one. The other's configured timeout replaces the
        /// remaining time only when summaryTimeout is true, this timeout is still running, and the
        /// other value is longer. Example: 1.5 s left and another instance with timeout 4 gives 4
        /// s. The other value is its raw configured timeout, not scaled by GetValueMultiplier.
        /// </summary>
        public virtual void Add(DamageEffect anotherEffect)
        {
            bool summaryTimeout = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetBool("summaryTimeout", false);
            if (this.timeout > 0f && anotherEffect.GetFloat("timeout", 0f) > this.timeout && summaryTimeout)
            {
                this.timeout = anotherEffect.GetFloat("timeout", 0f);
            }
        }

        /// <summary>
        /// The block feeds every weapon override and multiplier lookup. A non-empty blockLabel from
        /// config overwrites the block's label.
        /// </summary>
        public virtual void SetDamageBlock(DamageBlock block) 
        {
            this.damageBlock = block;

            if (!string.IsNullOrEmpty(this.blockLabel))
            {
                this.damageBlock.blockLabel = this.blockLabel;
            }
        }

        /// <summary>
        /// Two-level lookup. First the section value, with def as fallback. Then, if the block has
        /// a source weapon, the weapon config key "&lt;name&gt;_&lt;key&gt;", with the section
        /// value as its fallback. Example: effect burn with key damage reads burn_damage from the
        /// weapon, and reads the section's damage when the weapon has no such key.
        /// </summary>
        public float GetFloat(string key, float def = 0f) 
        {
            var value = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetFloat(key, def);
            if (this.damageBlock != null && this.damageBlock.GetSourceWeapon() != null)
            {
                return this.damageBlock.GetSourceWeapon().config.GetFloat(this.name + "_" + key, value);
            }
            return value;
        }

        /// <summary>
        /// Unlike GetFloat, when a source weapon exists its "&lt;name&gt;_&lt;key&gt;" array is
        /// returned as is, with no fallback to the section's array.
        /// </summary>
        public float[] GetFloatArray(string key)
        {
            var value = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetFloatArray(key);
            if (this.damageBlock != null && this.damageBlock.GetSourceWeapon() != null)
            {
                return this.damageBlock.GetSourceWeapon().config.GetFloatArray(this.name + "_" + key);
            }
            return value;
        }

        /// <summary>
        /// Same lookup as GetFloat, but the override comes from the affected entity's config
        /// instead of the weapon. Before Start sets effectProcessor, only the section value is
        /// returned.
        /// </summary>
        public float GetFloatSelf(string key, float def = 0f)
        {
            var value = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetFloat(key, def);
            if (this.effectProcessor != null)
            {
                return this.effectProcessor.Entity.config.GetFloat(this.name + "_" + key, value);
            }
            return value;
        }

        /// <summary>
        /// Integer form of GetFloat, with the same order of section value first and weapon override
        /// second.
        /// </summary>
        public int GetInt(string key, int def = 0)
        {
            var value = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetInt(key, def);
            if (this.damageBlock != null && this.damageBlock.GetSourceWeapon() != null)
            {
                return this.damageBlock.GetSourceWeapon().config.GetInt(this.name + "_" + key, value);
            }
            return value;
        }

        /// <summary>
        /// Multiplier for a configured value, based on the damage block's source entity. With a
        /// MechMakerComponent, the summed "&lt;name&gt;_&lt;key&gt;" value and the global perk
        /// value are percentages and def is ignored: 20 plus 5 gives 1 + 25 / 100 = 1.25. For a
        /// plain CharacterEntity, the perk value is added straight to def, so 0.1 with def 1 gives
        /// 1.1. Without a block, or for any other source, def is returned unchanged.
        /// </summary>
        public float GetValueMultiplier(string key, float def = 1f) 
        {
            if (this.damageBlock != null)
            {
                var mechmaker = this.damageBlock.GetSourceEntity().GetComponent<MechMakerComponent>();
                if (mechmaker != null)
                {
                    var addValue = mechmaker.GetConfigSumFloatValue(this.name + "_" + key, false) + GameController.Service<GlobalPerkService>().GetFloatValue(this.name + "_" + key, 0f);
                    var result = 1f + addValue / 100f;
                    return result;
                }
                else if (this.damageBlock.GetSourceEntity() is CharacterEntity)
                {
                    def += GameController.Service<GlobalPerkService>().GetFloatValue(this.name + "_" + key, 0f);
                }
                
            }
            return def;
        }

        /// <summary>
        /// Uses the same sources as GetValueMultiplier but returns the raw sum instead of a
        /// multiplier. A mech with 20 plus 5 gives 25. A CharacterEntity gives def plus the perk
        /// value. Any other case returns def.
        /// </summary>
        public float GetSummaryValue(string key, float def = 0f) 
        {
            if (this.damageBlock != null)
            {
                var mechmaker = this.damageBlock.GetSourceEntity().GetComponent<MechMakerComponent>();
                if (mechmaker != null)
                {
                    var addValue = mechmaker.GetConfigSumFloatValue(this.name + "_" + key, false) + GameController.Service<GlobalPerkService>().GetFloatValue(this.name + "_" + key, 0f);
                    return addValue;
                } 
                else if (this.damageBlock.GetSourceEntity() is CharacterEntity)
                {
                    def += GameController.Service<GlobalPerkService>().GetFloatValue(this.name + "_" + key, 0f);
                }
            }
            return def;
        }

        /// <summary>
        /// String form of GetFloat. The weapon's "&lt;name&gt;_&lt;key&gt;" wins, and the section
        /// value is its fallback.
        /// </summary>
        public string GetString(string key, string def = "") 
        {
            var value = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString(key, def);
            if (this.damageBlock != null && this.damageBlock.GetSourceWeapon() != null)
            {
                return this.damageBlock.GetSourceWeapon().config.GetString(this.name + "_" + key, value);
            }
            return value;
        }

        /// <summary>
        /// Unlike GetFloatArray, the weapon array is used only when it is non-null and non-empty;
        /// otherwise the section's array is returned.
        /// </summary>
        public string[] GetStringArray(string key)
        {
            var value = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetStringArray(key);
            if (this.damageBlock != null && this.damageBlock.GetSourceWeapon() != null)
            {
                var weaponValue = this.damageBlock.GetSourceWeapon().config.GetStringArray(this.name + "_" + key);
                if (weaponValue != null && weaponValue.Length > 0)
                {
                    return weaponValue;
                }
            }
            return value;
        }

        /// <summary>
        /// Physics callbacks for subclasses; the base versions do nothing.
        /// </summary>
        public virtual void OnTriggerEnter(Collider c) { }
        public virtual void OnControllerColliderHit(ControllerColliderHit c) { }

        /// <summary>
        /// Adds a health-card icon only when showIcon is exactly "true". iconName falls back to the
        /// effect's name when empty.
        /// </summary>
        internal void RefreshIcons()
        {
            var canShowIcon = this.GetString("showIcon", "");
            if (canShowIcon == "true")
            {
                var iconName = this.GetString("iconName", "");
                if (string.IsNullOrEmpty(iconName))
                {
                    iconName = this.name;
                }
                GameController.Service<UIHealthCardManager>().AddEffect(this.name, iconName, this.effectProcessor.Entity);
            }
        }

        /// <summary>
        /// Starts visuals on the target. The keys stopShaderEffects, startShaderEffects and
        /// fxEffects hold the name of a second key, and that key is read from the entity's config,
        /// or per body part from MechDetailService for a full mech, to get the actual list. Shaders
        /// named in the stop list are stopped before those in the start list are started.
        /// </summary>
        private void OnStartEffect()
        {
            if (this.effectProcessor.Entity is CharacterEntity)
            {
                var mechMaker = this.effectProcessor.GetComponent<MechMakerComponent>();
                // A character counts as a mech only with the component and all four details.
                // Otherwise it is handled like a non-character, with the tag "Untagged".
                if (mechMaker == null || mechMaker.GetHeadDetail() == null || mechMaker.GetBodyDetail() == null || mechMaker.GetHandsDetail() == null || mechMaker.GetLegsDetail() == null)
                {
                    // target without mech support
                    var stopShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("stopShaderEffects", ""));
                    for (var i = 0; i < stopShaderEffects.Length; i++)
                    {
                        GameController.Service<FXService>().StopShaderEffect(this.effectProcessor.gameObject, stopShaderEffects[i], "Untagged");
                    }
                    var startShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("startShaderEffects", ""));
                    for (var i = 0; i < startShaderEffects.Length; i++)
                    {
                        GameController.Service<FXService>().StartShaderEffect(this.effectProcessor.gameObject, this.GetString("shaderEffectsBankPath", ""), startShaderEffects[i], "Untagged");
                    }

                    var fxEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("fxEffects", ""));
                    if (fxEffects != null && fxEffects.Length > 0)
                        GameController.Service<FXService>().AttachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
                }
                else
                {
                    // target as MECH!!! //
                    for (var i = 0; i < DamageEffect.bodyTypes.Length; i++)
                    {
                        // The details array is rebuilt on every pass, and index i picks the part
                        // that matches bodyTypes[i]. For example, i = 2 pairs the hands detail's
                        // sub_type with "Hand".
                        var details = new string[] { mechMaker.GetHeadDetail().sub_type, mechMaker.GetBodyDetail().sub_type, mechMaker.GetHandsDetail().sub_type, mechMaker.GetLegsDetail().sub_type };
                        var mechDetailConfig = GameController.Service<MechDetailService>().GetConfig(mechMaker.MechType, details[i], DamageEffect.bodyTypes[i]);

                        var stopShaderEffects = mechDetailConfig.GetStringArray(this.GetString("stopShaderEffects", ""));
                        for (var j = 0; j < stopShaderEffects.Length; j++)
                        {
                            GameController.Service<FXService>().StopShaderEffect(this.effectProcessor.gameObject, stopShaderEffects[j], DamageEffect.bodyTypes[i]);
                        }

                        var startShaderEffects = mechDetailConfig.GetStringArray(this.GetString("startShaderEffects", ""));
                        for (var j = 0; j < startShaderEffects.Length; j++)
                        {
                            GameController.Service<FXService>().StartShaderEffect(this.effectProcessor.gameObject, this.GetString("shaderEffectsBankPath", ""), startShaderEffects[j], DamageEffect.bodyTypes[i]);
                        }
                    }

                    // For a mech, the FX list is read from the MechMakerComponent itself and
                    // attached once to the whole object after the part loop.
                    var fxEffects = mechMaker.GetStringArray(this.GetString("fxEffects", ""));
                    if (fxEffects != null && fxEffects.Length > 0)
                        GameController.Service<FXService>().AttachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
                }
            }
            else
            {
                // target not from CharacterEntity
                var stopShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("stopShaderEffects", ""));
                for (var i = 0; i < stopShaderEffects.Length; i++)
                {
                    GameController.Service<FXService>().StopShaderEffect(this.effectProcessor.gameObject, stopShaderEffects[i], "Untagged");
                }

                var startShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("startShaderEffects", ""));
                for (var i = 0; i < startShaderEffects.Length; i++)
                {
                    GameController.Service<FXService>().StartShaderEffect(this.effectProcessor.gameObject, this.GetString("shaderEffectsBankPath", ""), startShaderEffects[i], "Untagged");
                }

                var fxEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("fxEffects", ""));
                if (fxEffects != null && fxEffects.Length > 0)
                    GameController.Service<FXService>().AttachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
            }
        }

        /// <summary>
        /// Undoes OnStartEffect with the two lists swapped. Shaders from the start list are stopped
        /// and those from the stop list are started again, per body part for a full mech, and the
        /// FX are detached. Any change to how OnStartEffect resolves its keys must be mirrored
        /// here.
        /// </summary>
        private void OnStopEffect()
        {
            if (this.effectProcessor.Entity is CharacterEntity)
            {
                var mechMaker = this.effectProcessor.GetComponent<MechMakerComponent>();
                if (mechMaker == null || mechMaker.GetHeadDetail() == null || mechMaker.GetBodyDetail() == null || mechMaker.GetHandsDetail() == null || mechMaker.GetLegsDetail() == null)
                {
                    // target without mech support
                    var stopShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("startShaderEffects", ""));
                    for (var i = 0; i < stopShaderEffects.Length; i++)
                    {
                        GameController.Service<FXService>().StopShaderEffect(this.effectProcessor.gameObject, stopShaderEffects[i], "Untagged");
                    }
                    var startShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("stopShaderEffects", ""));
                    for (var i = 0; i < startShaderEffects.Length; i++)
                    {
                        GameController.Service<FXService>().StartShaderEffect(this.effectProcessor.gameObject, this.GetString("shaderEffectsBankPath", ""), startShaderEffects[i], "Untagged");
                    }

                    var fxEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("fxEffects", ""));
                    if (fxEffects != null && fxEffects.Length > 0)
                        GameController.Service<FXService>().DeattachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
                }
                else
                {
                    // target as MECH!!! //
                    for (var i = 0; i < DamageEffect.bodyTypes.Length; i++)
                    {
                        var details = new string[] { mechMaker.GetHeadDetail().sub_type, mechMaker.GetBodyDetail().sub_type, mechMaker.GetHandsDetail().sub_type, mechMaker.GetLegsDetail().sub_type };
                        var mechDetailConfig = GameController.Service<MechDetailService>().GetConfig(mechMaker.MechType, details[i], DamageEffect.bodyTypes[i]);

                        var stopShaderEffects = mechDetailConfig.GetStringArray(this.GetString("startShaderEffects", ""));
                        for (var j = 0; j < stopShaderEffects.Length; j++)
                        {
                            GameController.Service<FXService>().StopShaderEffect(this.effectProcessor.gameObject, stopShaderEffects[j], DamageEffect.bodyTypes[i]);
                        }

                        var startShaderEffects = mechDetailConfig.GetStringArray(this.GetString("stopShaderEffects", ""));
                        for (var j = 0; j < startShaderEffects.Length; j++)
                        {
                            GameController.Service<FXService>().StartShaderEffect(this.effectProcessor.gameObject, this.GetString("shaderEffectsBankPath", ""), startShaderEffects[j], DamageEffect.bodyTypes[i]);
                        }
                    }

                    var fxEffects = mechMaker.GetStringArray(this.GetString("fxEffects", ""));
                    if (fxEffects != null && fxEffects.Length > 0)
                        GameController.Service<FXService>().DeattachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
                }
            }
            else
            {
                // target not from CharacterEntity
                var stopShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("startShaderEffects", ""));
                for (var i = 0; i < stopShaderEffects.Length; i++)
                {
                    GameController.Service<FXService>().StopShaderEffect(this.effectProcessor.gameObject, stopShaderEffects[i], "Untagged");
                }
                var startShaderEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("stopShaderEffects", ""));
                for (var i = 0; i < startShaderEffects.Length; i++)
                {
                    GameController.Service<FXService>().StartShaderEffect(this.effectProcessor.gameObject, this.GetString("shaderEffectsBankPath", ""), startShaderEffects[i], "Untagged");
                }

                var fxEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("fxEffects", ""));
                if (fxEffects != null && fxEffects.Length > 0)
                    GameController.Service<FXService>().DeattachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
            }
        }

        #region Character Switch Effects
        /// <summary>
        /// Handles character deselection. objects[0] must be a GameObject, and only this
        /// processor's own object reacts. The stop sound plays, and FX are detached for a full mech
        /// or a non-character; a character without full mech details only gets the sound.
        /// </summary>
        private void OnDeselectCharacter(string eventName, object[] objects)
        {
            if ((objects[0] as GameObject) != this.effectProcessor.gameObject)
                return;

            var stopSoundKey = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("stopSoundKey", "");
            if (!string.IsNullOrEmpty(stopSoundKey))
            {
                this.effectProcessor.transform.AudioPostEvent(stopSoundKey);
            }

            var newCharacter = objects[0] as GameObject;
            if (newCharacter != this.effectProcessor.gameObject)
                return;


            if (this.effectProcessor.Entity is CharacterEntity)
            {
                var mechMaker = this.effectProcessor.GetComponent<MechMakerComponent>();
                if (mechMaker != null && mechMaker.GetHeadDetail() != null && mechMaker.GetBodyDetail() != null && mechMaker.GetHandsDetail() != null && mechMaker.GetLegsDetail() != null)
                {
                    // target as MECH!!! //

                    var fxEffects = mechMaker.GetStringArray(this.GetString("fxEffects", ""));
                    if (fxEffects != null && fxEffects.Length > 0)
                        GameController.Service<FXService>().DeattachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
                }
            }
            else
            {
                // target not from CharacterEntity
                var fxEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("fxEffects", ""));
                if (fxEffects != null && fxEffects.Length > 0)
                    GameController.Service<FXService>().DeattachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
            }
        }

        /// <summary>
        /// Mirror of OnDeselectCharacter. When this object is selected again, it plays the start
        /// sound and attaches the FX again.
        /// </summary>
        private void OnSelectCharacter(string eventName, object[] objects)
        {
            if ((objects[0] as GameObject) != this.effectProcessor.gameObject)
                return;

            var startSoundKey = ConfigDatabase.instance.GetSection("damageeffects", this.name).GetString("startSoundKey", "");
            if (!string.IsNullOrEmpty(startSoundKey))
            {
                this.effectProcessor.transform.AudioPostEvent(startSoundKey);
            }


            var newCharacter = objects[0] as GameObject;
            if (newCharacter != this.effectProcessor.gameObject)
                return;


            if (this.effectProcessor.Entity is CharacterEntity)
            {
                var mechMaker = this.effectProcessor.GetComponent<MechMakerComponent>();
                if (mechMaker != null && mechMaker.GetHeadDetail() != null && mechMaker.GetBodyDetail() != null && mechMaker.GetHandsDetail() != null && mechMaker.GetLegsDetail() != null)
                {
                    // target as MECH!!! //
                    var fxEffects = mechMaker.GetStringArray(this.GetString("fxEffects", ""));
                    if (fxEffects != null && fxEffects.Length > 0)
                        GameController.Service<FXService>().AttachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
                }
            }
            else
            {
                // target not from CharacterEntity
                var fxEffects = this.effectProcessor.Entity.config.GetStringArray(this.GetString("fxEffects", ""));
                if (fxEffects != null && fxEffects.Length > 0)
                    GameController.Service<FXService>().AttachEffects(this.effectProcessor.gameObject, this.GetString("fxEffectsBankPath", ""), fxEffects);
            }
        }
        #endregion
    }

    /// <summary>
    /// Raises resistance on damage that matches configured types, and marks configured effects as
    /// ignored on the target.
    /// </summary>
    public class EffectChangeTargetResistance : DamageEffect
    {
        public EffectChangeTargetResistance(string name) : base(name) { }

        public override void PassPreSend(Damage damage)
        {
            // This calls base.PassPreReceive, so the clear list is switched off on this outgoing
            // damage as well.
            base.PassPreReceive(damage);

            // Sub-type filter, where an empty list matches any damage. Names are parsed into
            // Damage.eDamageSubType case-insensitively, and an unknown name makes Enum.Parse
            // throw.
            var damageSubTypes = this.GetString("damageSubType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var checkSubtype = damageSubTypes.Length == 0;
            foreach (var damageSubType in damageSubTypes)
            {
                if ((Damage.eDamageSubType)System.Enum.Parse(typeof(Damage.eDamageSubType), damageSubType, true) == damage.damageSubType)
                {
                    checkSubtype = true;
                    break;
                }
            }

            // Type filter compared as exact strings; an empty list matches any type.
            var damageTypes = this.GetString("damageType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var checkType = damageTypes.Length == 0;
            foreach (var damageType in damageTypes)
            {
                if (damageType == damage.damageType)
                {
                    checkType = true;
                    break;
                }
            }

            if (checkType && checkSubtype)
            {
                // Both filters must pass, and then the configured resistance is added to the
                // damage's own resistance value.
                damage.resistance += this.GetFloat("resistance", 0f);
            }

            // Every name under effects is passed to SetIgnoreTargetEffect, whether or not the
            // filters matched.
            var effects = this.GetString("effects", "").Split(new char[] { ',' });

            foreach (var effect in effects)
            {
                damage.SetIgnoreTargetEffect(effect);
            }
        }
    }

    /// <summary>
    /// Sends back a share of matching received damage to the entity that dealt it.
    /// </summary>
    public class EffectDamageReturn : DamageEffect
    {
        public EffectDamageReturn(string name) : base(name) { }

        public override void PassReceive(Damage damage)
        {
            base.PassReceive(damage);

            var damageSubTypes = this.GetString("damageSubType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var checkSubtype = damageSubTypes.Length == 0;
            foreach(var damageSubType in damageSubTypes)
            {
                if ((Damage.eDamageSubType)System.Enum.Parse(typeof(Damage.eDamageSubType), damageSubType, true) == damage.damageSubType)
                {
                    checkSubtype = true;
                    break;
                }
            }

            var damageTypes = this.GetString("damageType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var checkType = damageTypes.Length == 0;
            foreach (var damageType in damageTypes)
            {
                if (damageType == damage.damageType)
                {
                    checkType = true;
                    break;
                }
            }

            if (checkType && checkSubtype)
            {
                // value is a percentage of the result of GetResistanceDamage: 80 with value 25
                // gives 80 * 25 / 100 = 20.
                var value = damage.GetResistanceDamage() * this.GetFloat("value", 0f) / 100f;
                var newBlock = new DamageBlock();
                newBlock.AddDamage(new Damage().SetDamageType(damage.damageType).SetDamageSubType(damage.damageSubType).SetDamageValue(value).SetIgnorePasses(true));
                // The new block's source is this entity and its target is the original sender. The
                // original block's weapon is kept.
                newBlock.sourceEntity = this.effectProcessor.Entity;
                newBlock.sourceWeapon = damage.parentBlock.GetSourceWeapon();
                this.effectProcessor.Entity.GetComponent<DamageProcessor>().SendDamage(damage.parentBlock.GetSourceEntity(), newBlock, null);
            }
        }
    }

    /// <summary>
    /// Runs several effects as one unit, forwarding the lifecycle and every Pass hook to its
    /// children.
    /// </summary>
    public class EffectGroup : DamageEffect
    {
        /// <summary>
        /// Children created in Start. Each is stopped and removed when its own Update reports
        /// expiry.
        /// </summary>
        public List<DamageEffect> activeEffects = new List<DamageEffect>();
        public EffectGroup(string name) : base(name) { }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            // Child names come from "effect" and can be overridden by the weapon. Each child gets
            // the group's block before its Start, so its overrides and multipliers use the same
            // source.
            var effects = this.GetString("effect", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach(var effectName in effects)
            {
                var effect = effectProcessor.CreateEffect(effectName);
                effect.SetDamageBlock(this.damageBlock);
                effect.Start(effectProcessor);
                this.activeEffects.Add(effect);
            }
        }

        /// <summary>
        /// Expired children are collected first and then stopped and removed, so the list is not
        /// changed while it is being scanned. The group's own timeout is checked afterwards by
        /// base.Update and can end the group while children remain.
        /// </summary>
        public override bool Update()
        {
            List<DamageEffect> remove = null;
            for(var i = 0; i < this.activeEffects.Count; i++)
            {
                if (this.activeEffects[i].Update())
                {
                    if (remove == null)
                    {
                        remove = new List<DamageEffect>();
                    }
                    remove.Add(this.activeEffects[i]);
                }
            }
            if (remove != null)
            {
                for (var i = 0; i < remove.Count; i++)
                {
                    remove[i].Stop();
                    this.activeEffects.Remove(remove[i]);
                }
            }

            return base.Update();
        }

        /// <summary>
        /// Stops every child before the group itself; the list is not cleared.
        /// </summary>
        public override void Stop()
        {
            for (var i = 0; i < this.activeEffects.Count; i++)
            {
                this.activeEffects[i].Stop();
            }

            base.Stop();
        }

        /// <summary>
        /// In all four Pass overrides, the children see the damage before the group's own hook
        /// runs.
        /// </summary>
        public override void PassPreReceive(Damage damage)
        {
            for (var i = 0; i < this.activeEffects.Count; i++)
            {
                this.activeEffects[i].PassPreReceive(damage);
            }

            base.PassPreReceive(damage);
        }

        public override void PassReceive(Damage damage)
        {
            for (var i = 0; i < this.activeEffects.Count; i++)
            {
                this.activeEffects[i].PassReceive(damage);
            }

            base.PassReceive(damage);
        }

        public override void PassPreSend(Damage damage)
        {
            for (var i = 0; i < this.activeEffects.Count; i++)
            {
                this.activeEffects[i].PassPreSend(damage);
            }

            base.PassPreSend(damage);
        }

        public override void PassSend(Damage damage)
        {
            for (var i = 0; i < this.activeEffects.Count; i++)
            {
                this.activeEffects[i].PassSend(damage);
            }

            base.PassSend(damage);
        }
    }

    /// <summary>
    /// Damage over time: on each interval it builds a damage block and delivers it to the entity
    /// the effect sits on.
    /// </summary>
    public class EffectPeriodicityDamage : DamageEffect
    {
        /// <summary>
        /// Seconds until the next hit, reloaded from config after each hit.
        /// </summary>
        private float damageTimeout = 0f;

        public EffectPeriodicityDamage(string name) : base(name) { }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            // The first hit comes after one full interval. An interval of 0 means a hit every
            // frame.
            this.damageTimeout = this.GetFloat("damageTimeout", 0f);
        }

        /// <summary>
        /// Example: damageTimeout 1 and effect timeout 5 give about five hits before base.Update
        /// reports expiry.
        /// </summary>
        public override bool Update()
        {
            this.damageTimeout -= Time.deltaTime;
            if (this.damageTimeout <= 0f)
            {
                this.damageTimeout = this.GetFloat("damageTimeout", 0f);
                this.OnDamageTimer();
            }

            return base.Update();
        }

        public virtual void OnDamageTimer() 
        {
            var block = new DamageBlock();
            block.isEffectDamage = true;
            if (this.damageBlock != null)
            {
                block.sourceEntity = this.damageBlock.GetSourceEntity();
                block.sourceWeapon = this.damageBlock.GetSourceWeapon();
            }
            else
            {
                // Without a damage block, the player's current character is used as the source and
                // no weapon is set.
                block.sourceEntity = GameController.instance.playerEntity.GetCurrentCharacter();
                block.sourceWeapon = null;
            }
            block.targetEntity = this.effectProcessor.Entity;

            // Flat and percent parts are added together. Example: damage 10 with multiplier 1,
            // plus damagePercent 5 of MaxAmount 400, gives 10 + 0.01 * 5 * 400 = 30. Without a
            // cached health component, the percent part is 0.
            var flatDamage = (this.GetFloat("damage", 0f) * this.GetValueMultiplier("damage", 1f));
            var percentDamage = this.effectProcessor.Entity.cachedHealthComponent != null ? 0.01f * this.GetFloat("damagePercent", 0f) * this.GetValueMultiplier("damagePercent", 1f) * this.effectProcessor.Entity.cachedHealthComponent.MaxAmount : 0f;
            
            // Damage type defaults to "physics", and the sub-type is always SPELL.
            var damage = Damage.Create(this.GetString("damageType", "physics"), Damage.eDamageSubType.SPELL, percentDamage + flatDamage);

            // The name and chance arrays are parallel. The chance array needs at least as many
            // entries as the name array, each one an integer, or indexing or int.Parse throws.
            var instantEffects = this.GetStringArray("instantEffect");
            var instantEffectChances = this.GetStringArray("instantEffectChance");
            for (var i = 0; i < instantEffects.Length; i++)
            {
                var chance = int.Parse(instantEffectChances[i]);
                if (MathfHelper.Chance(chance))
                {
                    damage.AddInstantEffectOnce(instantEffects[i]);
                }
            }

            var effects = this.GetStringArray("effect");
            var effectChances = this.GetStringArray("effectChance");
            for (var i = 0; i < effects.Length; i++)
            {
                var chance = int.Parse(effectChances[i]);
                if (MathfHelper.Chance(chance))
                {
                    damage.AddHangEffectOnce(effects[i]);
                }
            }

            // PassSend runs on the damage before it is added to the block.
            damage.PassSend();

            block.AddDamage(damage);

            // EvaluateSendDamage rescales each damage only when both source and target are known.
            if (block.sourceEntity != null && block.targetEntity != null)
            {
                for (var i = 0; i < block.GetDamageCount(); i++)
                {
                    block.GetDamage(i).SetDamageValue(GameController.Service<LevelService>().EvaluateSendDamage(block.sourceEntity, block.targetEntity, block.GetDamage(i).damageValue));
                }
            }

            // Delivered straight to the target's own DamageProcessor.ReceiveDamage, not through
            // SendDamage as EffectDamageReturn does.
            this.effectProcessor.Entity.GetComponent<DamageProcessor>().ReceiveDamage(block);
        }
    }
}
