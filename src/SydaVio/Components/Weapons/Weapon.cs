/*
 * Holds one weapon built from an XML config section, plus a data table of per-instance state such
 * as guid, remaining punches and the broken flag. It turns that config into animator triggers,
 * attack distances and damage blocks. The constructors fill the data table, broadcast it on the
 * weapon-changed event, and subscribe to config reloads and to later inventory updates of the
 * table. OnActivate and OnDeactivate equip or unequip the weapon on its entity, and Attack fires
 * the animation. OnAnimationAttack sends the damage built by GetDamageBlock, then wears the weapon
 * down through Punch, which rebroadcasts the changed data.
 */
using System;
using System.Linq;
using System.Collections;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.DamageSystem;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using SydaVio.Main.Services;

namespace SydaVio.Components.Weapons
{
	public class Weapon
    {
        public const string EVENT_MECH_WEAPON_CHANGED = "EVENT_MECH_WEAPON_CHANGED";        

        protected string name;
        protected bool isActivated;
        /// <summary>
        /// Index of the attack within the per-punch config arrays. Attack and AttackStrong set it
        /// to their argument, which defaults to -1, and OnAnimationAttack sets it to the punch that
        /// lands.
        /// </summary>
        public int punchIndex = 0;
        public bool isLastPunchMiss = false;
        protected GameEntity sourceEntity;

        /// <summary>
        /// Per-punch values filled by LoadConfig. A config with a single number gives a one-element
        /// array, which then serves every punch index through the first-entry fallback.
        /// </summary>
        protected float[] distance;
        protected float[] range;
        protected float[] sector;

        public XmlSectionAccessor config;
        /// <summary>
        /// Per-instance state saved and restored by the weapon managers and shared through the
        /// weapon-changed event. Both constructors make sure the keys itemType, punch_count,
        /// isBroken, config, name and guid exist.
        /// </summary>
        public Hashtable data;

        /// <summary>
        /// "none" marks a sound key not yet looked up. After the first lookup the field holds the
        /// config value, and an empty value falls back to Name.
        /// </summary>
        private string _cachedSoundKey = "none";
        /// <summary>
        /// Kept so the finalizer can remove the exact delegate that was added to the reload event.
        /// </summary>
        private ConfigDatabase.DatabaseReload reloadHandler;

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        /// <summary>
        /// Creates a weapon with fresh state: punch_count starts at punchLimit (0 when absent) and
        /// a new guid is drawn. punch_count is added before isBroken because CheckBroken reads it
        /// from the table being built.
        /// </summary>
        public Weapon(XmlSectionAccessor config, GameEntity entity)
        {
            this.config = config;
            name = config.sectionName;
            sourceEntity = entity;
            ConfigDatabase.instance.OnDatabaseReloaded += reloadHandler = ReloadHandler(new WeakReference<Weapon>(this));
            data = new Hashtable();
            data.Add("itemType", "weapon");
            data.Add("punch_count", config.GetFloat("punchLimit", 0));            
            data.Add("isBroken", CheckBroken());
            data.Add("config", entity.config.GetString("weaponBank",""));
            data.Add("name", name);
            data.Add("guid", Guid.NewGuid());
            // The state is published with the key "equipment". This weapon's own data handler
            // ignores it, since it only takes tables tagged "inventory".
            GlobalEvents.Execute(EVENT_MECH_WEAPON_CHANGED, new object[] { name, data, "equipment" });
            GlobalEvents.AttachToEvent(EVENT_MECH_WEAPON_CHANGED, DataChangedHandler(new WeakReference<Weapon>(this)));
            LoadConfig();
        }

        public string[] GetTags()
        {
            string[] tags = new string[0];
            if (config != null)
                tags = config.GetStringArray("tags");

            // Falls back to a single tag equal to the weapon name when the config is missing or
            // lists no tags.
            if (tags == null || tags.Length == 0)
                return new string[] { Name };
            else
                return tags;
        }

        public string GetSoundKey()
        {
            if (_cachedSoundKey != "none")
            {
                if (string.IsNullOrEmpty(_cachedSoundKey))
                    return Name;
                else
                    return _cachedSoundKey;
            }
            else
            {
                if (config != null)
                {
                    // A missing soundKey caches Name itself, so later calls skip the config
                    // lookup.
                    _cachedSoundKey = config.GetString("soundKey", Name);
                    return _cachedSoundKey;
                }
                return Name;
            }
        }

        /// <summary>
        /// Restores a weapon from a saved table. The table is cloned, so later changes here do not
        /// touch the caller's copy. Keys already present, such as guid and punch_count, are kept,
        /// and only missing keys get the same defaults as a new weapon.
        /// </summary>
        public Weapon(XmlSectionAccessor config, GameEntity entity, Hashtable data)
        {
            this.config = config;
            name = config.sectionName;
            sourceEntity = entity;
            ConfigDatabase.instance.OnDatabaseReloaded += reloadHandler = ReloadHandler(new WeakReference<Weapon>(this));

            this.data = (Hashtable)data.Clone();
            if (this.data == null)
                this.data = new Hashtable();

            if (!this.data.ContainsKey("guid"))
                this.data.Add("guid", Guid.NewGuid());
            if (!this.data.ContainsKey("punch_count"))
                this.data.Add("punch_count", config.GetFloat("punchLimit", 0));            
            if (!this.data.ContainsKey("isBroken"))
                this.data.Add("isBroken", CheckBroken());
            if (!this.data.ContainsKey("config"))
                this.data.Add("config", entity.config.GetString("weaponBank", ""));
            if (!this.data.ContainsKey("itemType"))
                this.data.Add("itemType", "weapon");
            if (!this.data.ContainsKey("name"))
                this.data.Add("name", name);

            GlobalEvents.Execute(EVENT_MECH_WEAPON_CHANGED, new object[] { name, data, "equipment" });
            GlobalEvents.AttachToEvent(EVENT_MECH_WEAPON_CHANGED, DataChangedHandler(new WeakReference<Weapon>(this)));
            LoadConfig();
        }

        public string GetGuid()
        {
            // Both constructors ensure the guid key, so it is present until an inventory update
            // replaces the table.
            return data["guid"].ToString();
        }

        /// <summary>
        /// A zero or positive scalar wins. When GetFloat gives a negative value, including its -1
        /// default for a missing key, the key is read as a list instead. For example distance="3"
        /// gives [3], while a list gives one entry per punch index.
        /// </summary>
        public void LoadConfig()
        {
            var single_distance = config.GetFloat("distance", -1f);
            var single_range = config.GetFloat("range", -1f);
            var single_sector = config.GetFloat("sector", -1f);

            distance = (single_distance < 0f) ? config.GetFloatArray("distance") : new float[] { single_distance };
            range = (single_range < 0f) ? config.GetFloatArray("range") : new float[] { single_range };
            sector = (single_sector < 0f) ? config.GetFloatArray("sector") : new float[] { single_sector };
        }

        void OnWeaponDataChanged(string eventName, object[] objects)
        {
            // Only adopts a copy of a table broadcast with the key "inventory". The weapon name in
            // objects[0] is not compared, so any inventory broadcast replaces this weapon's table.
            if (objects.Length == 3)
            {
                var key = objects[2] as string;
                if (key != "inventory")
                    return;

                data = (Hashtable)((Hashtable)objects[1]).Clone();
            }
        }

        // The events hold the weapon weakly, so that a weapon no one keeps is collected: its finalizer unsubscribes from
        // the database, and its handler of the weapon events detaches itself at the next event (on the game's thread).
        private static ConfigDatabase.DatabaseReload ReloadHandler(WeakReference<Weapon> weak)
        {
            // Captures only the weak reference, so the delegate stored on the database does not
            // keep the weapon alive. Once the weapon is collected, the call does nothing.
            return () => { Weapon weapon; if (weak.TryGetTarget(out weapon)) weapon.OnDatabaseReloaded(); };
        }

        private static Action<string, object[]> DataChangedHandler(WeakReference<Weapon> weak)
        {
            // Declared first and assigned after, so the lambda can pass itself to DetachFromEvent
            // once its weapon is gone.
            Action<string, object[]> handler = null;
            handler = (eventName, objects) =>
            {
                Weapon weapon;
                if (weak.TryGetTarget(out weapon)) weapon.OnWeaponDataChanged(eventName, objects);
                else GlobalEvents.DetachFromEvent(EVENT_MECH_WEAPON_CHANGED, handler);
            };
            return handler;
        }

        ~Weapon()
        {
            if (ConfigDatabase.instance != null) ConfigDatabase.instance.OnDatabaseReloaded -= reloadHandler;
        }

        public virtual void OnDatabaseReloaded()
        {
            // Only an active weapon on a character reapplies animation speeds and rereads
            // distance, range and sector. Other weapons keep the arrays they loaded.
            if (this.sourceEntity is CharacterEntity && this.isActivated)
            {
                this.SetAnimationSpeed(this.sourceEntity.gameObject.GetComponent<AnimatorStateController>());
                LoadConfig();
            }
        }

        public float GetAttackDistance(int punchIndex = 0)
        {
            // Past the end of the array the first entry is used, and an empty array gives 0. The
            // result is scaled by the owner's distance effector: distance [2, 3] with effector 1.5
            // gives 4.5 for punch 1 and 3 for punch 7.
            if (punchIndex >= distance.Length)
            {
                if (distance.Length != 0)
                    return distance[0] * GameController.Service<WeaponModifierService>().GetDistanceEffector(sourceEntity.gameObject);
                else
                    return 0;
            }
            
            return distance[punchIndex] * GameController.Service<WeaponModifierService>().GetDistanceEffector(sourceEntity.gameObject);
        }

        public float GetAttackRange(int punchIndex = 0)
        {            
            // Same lookup as GetAttackDistance, scaled by the range effector instead.
            if (punchIndex >= range.Length)
            {
                if (range.Length != 0)
                    return range[0] * GameController.Service<WeaponModifierService>().GetRangeEffector(sourceEntity.gameObject);
                else
                    return 0;
            }

            return range[punchIndex] * GameController.Service<WeaponModifierService>().GetRangeEffector(sourceEntity.gameObject);
        }

        public float GetSector(int punchIndex = 0, float angle = 45f)
        {
            // Scaled by the sector effector and clamped to 0..180 degrees, so a sector of 90 with
            // effector 2.5 gives 180. An empty array returns the angle argument unscaled and
            // unclamped.
            if (punchIndex >= sector.Length)
            {
                if (sector.Length != 0)
                    return Mathf.Clamp(sector[0] * GameController.Service<WeaponModifierService>().GetSectorffector(sourceEntity.gameObject), 0, 180);
                else
                    return angle;
            }

            return Mathf.Clamp(sector[punchIndex] * GameController.Service<WeaponModifierService>().GetSectorffector(sourceEntity.gameObject), 0, 180);
        }

        public void SetAnimationSpeed(AnimatorStateController stateController)
        {
            // Sets one animator state per entry of the effect list, named prefix plus index, all
            // to the same scale. For example, prefix "hit_" with three effects sets hit_0, hit_1
            // and hit_2. A missing animationSpeedScale gives 0.
            float scale = config.GetFloat("animationSpeedScale", 0);
            string[] effectNames = config.GetStringArray("effect");
            for (int i = 0; i < effectNames.Length; i++)
            {
                string prefix = config.GetString("animationSpeedScalePrefix", "") + i;
                stateController.SetAnimatorStateSpeed(prefix, scale);
            }
        }

        public virtual void OnActivate(GameEntity entity)
        {
            isActivated = true;
            // For the player, the items table decides the slot. A tag of "weapon" or no tag equips
            // base_weapon_name as melee; any other tag equips it as a shooting weapon and marks it
            // not reloaded. Other entities instead show the transforms listed in transform and
            // hide those in deactivate_transform, searched under the owner. Names that are not
            // found are skipped.
            if (entity.gameObject.IsPlayer())
            {
                MechMakerComponent mechMaker = entity.GetComponent<MechMakerComponent>();
                if (mechMaker != null)
                {
                    string itemType = ConfigDatabase.instance.GetTable("items").GetString(name, "tag", "");
                    if (itemType == "weapon" || string.IsNullOrEmpty(itemType))
                    {
                        mechMaker.SetMeleeWeapon(config.GetString("base_weapon_name", ""));
                    } else
                    {
                        mechMaker.SetShootWeapon(config.GetString("base_weapon_name", ""));
                        entity.GetComponent<PlayerController>().SetNotReloadedShootingWeapon();
                    }                    
                }
            } else
            {
                config.GetStringArray("transform")
                    .Select((x) => sourceEntity.transform.AdvancedFind(x))
                    .Where((x) => x != null)
                    .ToList()
                    .ForEach((x) =>
                {
                    x.ToggleComponent<Renderer>(true, true);
                    x.gameObject.SetActive(true);
                });

                config.GetStringArray("deactivate_transform")
                    .Select((x) => sourceEntity.transform.AdvancedFind(x))
                    .Where((x) => x != null)
                    .ToList()
                    .ForEach((x) =>
                    {
                        x.ToggleComponent<Renderer>(false, true);
                        x.gameObject.SetActive(false);
                    });
            }

            // Self effects are added in either branch, and OnDeactivate removes the same list.
            if (sourceEntity != null)
            {
                var processor = sourceEntity.GetComponent<DamageEffectProcessor>();
                    if (processor != null)
                    {
                    string[] selfEffects = config.GetStringArray("self_effects");
                    foreach (string selfEffect in selfEffects)
                        processor.AddEffect(selfEffect);
                    }
            }
        }

        public virtual void OnDeactivate(GameEntity entity)
        {
            isActivated = false;
            // Reverses OnActivate. For a player's shooting weapon, each game entity under
            // bullet_place (or "bullet place") is destroyed before the shooting slot is cleared;
            // the melee slot is left as set. Other entities get the transform renderers turned off
            // while those objects stay active, and the deactivate_transform objects are shown
            // again.
            if (entity.gameObject.IsPlayer())
            {
                MechMakerComponent mechMaker = entity.GetComponent<MechMakerComponent>();
                if (mechMaker != null)
                {
                    string itemType = ConfigDatabase.instance.GetTable("items").GetString(name, "tag", "");
                    if (itemType != "weapon" && !string.IsNullOrEmpty(itemType))
                    {
                        Transform bulletPlace = entity.transform.FindTransformByName("bullet_place");
                        if (bulletPlace == null)
                            bulletPlace = entity.transform.FindTransformByName("bullet place");
                        if (bulletPlace != null)
                        {
                            foreach (Transform he in bulletPlace) 
                            {
                                if (he.gameObject.GetGameEntity() != null)
                                {
                                    EntityFactory.Destroy(he.gameObject.GetGameEntity(), false);
                                }
                            }
                        }

                        mechMaker.SetShootWeapon(null);
                    }
                }
            } else
            {
                config.GetStringArray("transform")
                    .Select((x) => sourceEntity.transform.AdvancedFind(x))
                    .Where((x) => x != null)
                    .ToList()
                    .ForEach((x) => x.ToggleComponent<Renderer>(false, true));

                config.GetStringArray("deactivate_transform")
                    .Select((x) => sourceEntity.transform.AdvancedFind(x))
                    .Where((x) => x != null)
                    .ToList()
                    .ForEach((x) =>
                    {
                        x.ToggleComponent<Renderer>(true, true);
                        x.gameObject.SetActive(true);
                    });
            }

            if (sourceEntity != null)
            {
                var processor = sourceEntity.GetComponent<DamageEffectProcessor>();
                if (processor != null)
                {
                    string[] selfEffects = config.GetStringArray("self_effects");
                    foreach (string selfEffect in selfEffects)
                        processor.RemoveEffect(selfEffect);
                }
            }
        }

        public virtual void Attack(int punch = -1)
        {
            punchIndex = punch;
            
            // Names are paired with values by index, for floats and for ints alike, so each value
            // list needs at least as many entries as its name list. The parameters are set before
            // the trigger, so the transition sees them.
            string[] triggers;
            float[] values;
            triggers = config.GetStringArray("trigger_variable_float"); 
            values = config.GetFloatArray("trigger_value_float");
            for (int i = 0; i < triggers.Length; i++)
            {
                sourceEntity.GetComponent<Animator>().SetFloat(triggers[i], values[i]);
            }

            triggers = config.GetStringArray("trigger_variable_int");
            int[] values_int = config.GetIntArray("trigger_value_int");
            for (int i = 0; i < triggers.Length; i++)
            {
                sourceEntity.GetComponent<Animator>().SetInteger(triggers[i], values_int[i]);
            }

            sourceEntity.GetComponent<Animator>().SetTrigger(config.GetString("trigger", ""));
        }

        public virtual void AttackStrong(int punch = -1)
        {
            // Same sequence as Attack, using the strong keys.
            punchIndex = punch;
            string[] triggers;
            float[] values;
            triggers = config.GetStringArray("trigger_strong_variable_float");
            values = config.GetFloatArray("trigger_strong_value_float");
            for (int i = 0; i < triggers.Length; i++)
            {
                sourceEntity.GetComponent<Animator>().SetFloat(triggers[i], values[i]);
            }

            triggers = config.GetStringArray("trigger_strong_variable_int");
            int[] values_int = config.GetIntArray("trigger_strong_value_int");
            for (int i = 0; i < triggers.Length; i++)
            {
                sourceEntity.GetComponent<Animator>().SetInteger(triggers[i], values_int[i]);
            }

            sourceEntity.GetComponent<Animator>().SetTrigger(config.GetString("trigger_strong", ""));
        }

        public virtual void ResetTriger()
        {
            // Clears whichever of the two triggers is configured, so a trigger that was set but
            // not consumed does not fire later.
            if (!string.IsNullOrEmpty(config.GetString("trigger_strong", "")))
                sourceEntity.GetComponent<Animator>().ResetTrigger(config.GetString("trigger_strong", ""));
            if (!string.IsNullOrEmpty(config.GetString("trigger", "")))
                sourceEntity.GetComponent<Animator>().ResetTrigger(config.GetString("trigger", ""));
        }

        public virtual bool OnAnimationAttack(int punchIndex = 0, Vector3 targetPoint = default(Vector3), GameEntity onlyForEntity = null, bool isImproved = false, bool showMiss = false)
        {
            // isBroken is refreshed before sending so the stored flag matches the state used for
            // this hit. A punch is counted only when SendDamageWeapon returns true.
            this.punchIndex = punchIndex;
            data["isBroken"] = CheckBroken();
            bool punched = DamageSenderHelper.SendDamageWeapon(sourceEntity, punchIndex, this, onlyForEntity, null, isImproved, showMiss);
            if (punched)
                Punch();
            return punched;
        }

        protected void Punch()
        {
            // Only breakable weapons wear. punch_count drops by one and stops at 0, and progress
            // becomes the share left: 4 of punchLimit 10 gives 0.4. The table is broadcast as
            // "equipment" even when punch_count is absent.
            if (config.GetBool("possibleToBreakDown", false))
            {
                if (data.ContainsKey("punch_count"))
                {
                    int punchCount = int.Parse(data["punch_count"].ToString());
                    punchCount -= 1;
                    if (punchCount < 0)
                        punchCount = 0;
                    data["punch_count"] = punchCount;
                    data["progress"] = punchCount / config.GetFloat("punchLimit", 0);
                }
                GlobalEvents.Execute(EVENT_MECH_WEAPON_CHANGED, new object[] { name, data, "equipment" });
            }
        }

        public float GetBrokenAmount()
        {
            // Share of punches left, or 1 for a weapon that cannot break: 3 left of punchLimit 10
            // gives 0.3.
            if (config.GetBool("possibleToBreakDown", false) && data != null && data.ContainsKey("punch_count"))
            {
                float brokenAmount = System.Convert.ToSingle(data["punch_count"]) / config.GetFloat("punchLimit", 0);
                return brokenAmount;
            }
            return 1;
        }

        public bool CheckBroken()
        {
            if (config.GetBool("possibleToBreakDown", false) && data != null && data.ContainsKey("punch_count"))
            {
                int punchCount = int.Parse(data["punch_count"].ToString());                
                // ratio is fixed at 0, so new_count is always 0. A breakable weapon therefore
                // counts as broken exactly when punch_count is 0 or less.
                float ratio = 0;
                float punch_limit = config.GetFloat("punchLimit", 0);
                int new_count = (int)((float)punch_limit * (ratio / 100f));
                if (new_count >= punchCount)
                    return true;
            }
            return false;
        }

        public DamageBlock GetDamageBlock(int punchIndex = 0, bool isImproved = false)
        {
            // The subtype is RANGED for shooting weapons and MELEE otherwise, unless damageSubType
            // names one; the name is parsed case-insensitively.
            var subType = (this is ShootingWeapon) ? Damage.eDamageSubType.RANGED : Damage.eDamageSubType.MELEE;
            string tempSubType = config.GetString("damageSubType", "");
            if (!string.IsNullOrEmpty(tempSubType))
                subType = (Damage.eDamageSubType)Enum.Parse(typeof(Damage.eDamageSubType), tempSubType, true);

            // Type, amount and chance are parallel lists indexed by type. Each falls back to a
            // single config value: physics, 0, and 100 per type for chance.
            string[] types = config.GetStringArray("damageType");
            float[] amount = config.GetFloatArray("damage");
            float[] chance = config.GetFloatArray("damageChance");

            if (types.Length == 0) {
                types = new string[] { config.GetString("damageType", "physics") };
            }
            if (amount.Length == 0) {
                amount = new float[] { config.GetFloat("damage", 0) };
            }
            if (chance.Length == 0) {
                chance = Enumerable.Repeat(100f, types.Length).ToArray();
            }
            bool isWeaponBroken = CheckBroken();

            float[] manualDamageScales = config.GetFloatArray("damages");
            float manualDamageMultiplier = 1f;
            // The per-punch multiplier from damages applies only when the list reaches punchIndex;
            // otherwise it is 1.
            if (manualDamageScales.Length > punchIndex)
            {
                manualDamageMultiplier = manualDamageScales[punchIndex];
            }
            float penaltyOfWeaponBreakDown = (isWeaponBroken) ? 0.3f : 1f;
            string[] effects = config.GetStringArray("effect");
            string[] knockbacks = new string[0];
            // The effect entry for this punch is a comma list of hang effects with empty items
            // dropped. instant_effect is read the same way below.
            if (effects.Length > punchIndex)
            {
                knockbacks = effects[punchIndex].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            }

            string[] instant_effects = config.GetStringArray("instant_effect");
            string[] instant_effectsKnockbacks = new string[0];
            if (instant_effects.Length > punchIndex)
            {
                instant_effectsKnockbacks = instant_effects[punchIndex].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            }

            var ret = new DamageBlock();
            ret.sourceEntity = sourceEntity;
            ret.sourceWeapon = this;

            var rages = config.GetIntArray("rage");
            if (rages.Length > punchIndex)
                ret.rage = rages[punchIndex];

            var mechMaker = sourceEntity.GetComponent<MechMakerComponent>();
            // Chances are percentages. They are raised by the sums of the mech's config values
            // and, for characters, by the global perk values. Both are keyed by type and by type
            // plus subtype, e.g. damage_fire_chance and damage_fire_melee_chance.
            if (mechMaker != null)
            {
                for (int i = 0; i < types.Length; i++)
                {
                    chance[i] += mechMaker.GetConfigSumFloatValue("damage_" + types[i] + "_chance");
                    chance[i] += mechMaker.GetConfigSumFloatValue("damage_" + types[i] + "_" + subType.ToString().ToLower() + "_chance");
                }
            }
            if (sourceEntity is CharacterEntity)
            {
                var perkService = GameController.Service<GlobalPerkService>();
                for (int i = 0; i < types.Length; i++)
                {
                    chance[i] += perkService.GetFloatValue("damage_" + types[i] + "_chance");
                    chance[i] += perkService.GetFloatValue("damage_" + types[i] + "_" + subType.ToString().ToLower() + "_chance");
                }
            }

            for (int i = 0; i < types.Length; i++)
            {
                // Each type is rolled on its own, so a block can carry several damages or none.
                if (MathfHelper.Chance(chance[i]))
                {
                    // Each amount is the base times the punch multiplier, times 0.3 when broken
                    // and 1.3 when improved. For example, 20 with multiplier 1.5, broken and
                    // improved, gives 20 × 1.5 × 0.3 × 1.3 = 11.7.
                    var dmg = Damage.Create(types[i], subType, amount[i] * manualDamageMultiplier * penaltyOfWeaponBreakDown * ((isImproved) ? 1.3f : 1f));
                    // Marked strong for any punch after the first, but only when the owner is the
                    // player.
                    dmg.SetStrong(punchIndex > 0 && sourceEntity.gameObject.IsPlayer());
                    if (i == 0) // THERE MAYBE PROBLEM WITH multi-damage
                    {
                        // Hang and instant effects go only on the first type's damage, so they are
                        // not added when that type's roll fails.
                        for (int k = 0; k < knockbacks.Length; k++)
                        {
                            dmg.AddHangEffectOnce(knockbacks[k]);
                        }

                        for (int k = 0; k < instant_effectsKnockbacks.Length; k++)
                        {
                            dmg.AddInstantEffectOnce(instant_effectsKnockbacks[k]);
                        }
                    }
                    ret.AddDamage(dmg);
                }
            }

            // A block is never returned empty: when every roll fails, a zero physics melee damage
            // is added.
            if (ret.GetDamageCount() == 0)
            {
                Debug.LogWarning("DamageBlock contains no damage!");
                ret.AddDamage(Damage.Create("physics", Damage.eDamageSubType.MELEE, 0));
            }
            return ret;
        }

        public GameEntity[] GetRangedEntities(int punchIndex)
        {
            // Uses the raw sector for the punch, or 45 when missing, without the effector and
            // clamp that GetSector applies. The range comes from GetAttackRange and so is scaled.
            var sectorData = config.GetFloatArray("sector");
            float sector = 45f;

            if (punchIndex < sectorData.Length)
                sector = sectorData[punchIndex];

            var ret = DamageSenderHelper.GetRangedEntities(sourceEntity,
                sector,
                2f,
                GetAttackRange(punchIndex));

            return ret;
        }

        /// <summary>
        /// Hooks for subclasses; the base weapon does nothing here.
        /// </summary>
        public virtual void ApplyDamage(GameEntity targetEntity)
        {
        }

        public virtual void ApplyDamage(Vector3 position)
        {
        }
    }
}
