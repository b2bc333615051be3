/*
 * One typed amount of damage with the effects it may carry: instant effect objects that hook each
 * pass, and hang effects kept by name. Fluent setters build it. Once it belongs to a DamageBlock,
 * the factor and chance passes read bonuses from the source weapon config, the source's
 * MechMakerComponent and, for characters, global perks. PassDamageFactor scales damageValue, and
 * PassEffectChancing drops instant effects that fail their roll and disables hang effects that
 * fail theirs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydaVio;
using SydaVio.Components.Weapons;
using SydaVio.Entities;
using SydaVio.Entities.Player;
using SydaVio.AI;
using SydaVio.DamageSystem.Effects;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Components.Character;

namespace SydaVio.DamageSystem
{
	public class Damage
	{
		public enum eDamageSubType
		{
			SHOOT,
			MELEE,
			/// <summary>
			/// RANGED is an alias with the same value as SHOOT.
			/// </summary>
			SPELL, CUSTOM, RANGED = SHOOT
		}

		public eDamageSubType damageSubType;
		public string damageType;
		public float damageValue;
		/// <summary>
		/// A percentage: 20 cuts the damage by a fifth, and a negative value raises it.
		/// </summary>
		public float resistance;
		public List<InstantDamageEffect> instantEffects = new List<InstantDamageEffect>();
		/// <summary>
		/// Names of hang effects. A failed roll or a toggle-off never removes a name here; it lists
		/// the name in disabledEffects instead.
		/// </summary>
		public List<string> hangEffects = new List<string>();
		public bool ignorePasses = false;
		public Dictionary<string, string> options = new Dictionary<string, string>();
		public List<string> ignoreTargetEffects = new List<string>();
		/// <summary>
		/// Entries may be effect names, tags or "*", as IsEffectDisabled shows.
		/// </summary>
		public List<string> disabledEffects = new List<string>();
		/// <summary>
		/// Names listed here override disabledEffects.
		/// </summary>
		public List<string> forceEnabledEffects = new List<string>();
		public List<string> floatLabels = new List<string>();
		public bool isStrong = false;
		
		public DamageBlock parentBlock;

		public override string ToString ()
		{

			return string.Format("====\r\n" +
			                     "damageSubType: {0}\r\n" +
			                     "damageType: {1}\r\n" +
			                     "damageValue: {2}\r\n" +
			                     "resistance: {3}\r\n" +
			                     "instantEffects: {4}\r\n" +
			                     "hangEffects: {5}\r\n" +
			                     "ignorePasses: {6}\r\n" +
			                     "ignoreTargetEffects: {7}\r\n" +
			                     "disabledEffects: {8}\r\n" +
			                     "====",
			                     damageSubType,
			                     damageType,
			                     damageValue,
			                     resistance,
			                     String.Join(",", instantEffects.Select(x=>x.GetName()).ToArray()),
			                     string.Join(",", hangEffects.ToArray()),
			                     ignorePasses,
			                     string.Join(",", ignoreTargetEffects.ToArray()),
			                     string.Join(",", disabledEffects.ToArray()));
		}

		public Damage Clone()
		{
			Damage damage = new Damage ();

			damage.damageSubType = this.damageSubType;
			damage.damageType = this.damageType;
			damage.damageValue = this.damageValue;
			damage.resistance = this.resistance;
			// Instant effects are rebuilt by name, so the copy gets fresh instances bound to it. A
			// name that cannot be instanced is left out.
			for(int i = 0; i < instantEffects.Count; i++) {
				damage.AddInstantEffectOnce(instantEffects[i].GetName());
			}
			// Lists and options are copied, so later changes to the clone do not reach this
			// damage.
			damage.hangEffects = new List<string>(this.hangEffects);
			damage.ignorePasses = this.ignorePasses;
			damage.options = new Dictionary<string, string>(this.options);
			damage.ignoreTargetEffects = new List<string>(this.ignoreTargetEffects);
			damage.disabledEffects = new List<string>(this.disabledEffects);
			damage.forceEnabledEffects = new List<string>(this.forceEnabledEffects);
			damage.isStrong = isStrong;

			return damage;
		}

		public void AddFloatLabel(string label)
		{
			this.floatLabels.Add (label);
		}

		public Damage SetStrong(bool flag)
		{
			isStrong = flag;
			return this;
		}

		public Damage SetDamageBlock(DamageBlock parentBlock)
		{
			this.parentBlock = parentBlock;
			return this;
		}

		public Damage SetDamageType(string damageType)
		{
			// A null or empty type falls back to "physics".
			if (string.IsNullOrEmpty (damageType))
				damageType = "physics";
			this.damageType = damageType;
			return this;
		}

		public Damage SetDamageValue(float damageValue)
		{
			this.damageValue = damageValue;
			return this;
		}

		public Damage SetDamageSubType(eDamageSubType damageSubType)
		{
			this.damageSubType = damageSubType;
			return this;
		}

		public Damage SetIgnorePasses(bool flag)
		{
			ignorePasses = flag;
			return this;
		}

		public Damage SetIgnoreTargetEffect(string effect)
		{
			ignoreTargetEffects.Add(effect);
			return this;
		}

		public Damage AddOption(string key, string value)
		{
			options [key] = value;
			return this;
		}

		public Damage AddInstantEffect(InstantDamageEffect instantEffect)
		{
			// Unlike the Once variants, this allows duplicates and does not call SetDamage on the
			// effect.
			instantEffects.Add(instantEffect);
			return this;
		}

		public Damage AddInstantEffectOnce(InstantDamageEffect instantEffect)
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				// Duplicates are found by name. The effect is bound to this damage only when it is
				// actually added.
				if(instantEffects[i].GetName() == instantEffect.GetName()) {
					return this;
				}
			}
			instantEffect.SetDamage (this);
			instantEffects.Add(instantEffect);
			return this;
		}

		public Damage AddInstantEffectOnce(string name)
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				if(instantEffects[i].GetName() == name) {
					return this;
				}
			}

			// The effect's class path comes from the "class" setting of its "damageeffects"
			// section, and the name is passed to its constructor.
			InstantDamageEffect instanceEffect = InstancingHelper.CreateInstanceByClasspath <InstantDamageEffect>(ConfigDatabase.instance.GetSection ("damageeffects", name).GetString ("class", ""), new object[] { name });

			if(instanceEffect == null) {
				Debug.LogWarning("Can not add instant effect: " + name);
				// Returns null rather than this, so a chain that continues after this call needs a
				// check.
				return null;
			}

			return AddInstantEffectOnce(instanceEffect);
		}

		public Damage AddHangEffectOnce(string name)
		{
			if(!this.hangEffects.Contains(name))
				this.hangEffects.Add (name);
			return this;
		}

		public Damage AddHangEffectsOnce(string []names)
		{
			for (int i = 0; i < names.Length; i++) {
				AddHangEffectOnce(names[i]);
			}
			return this;
		}

		public void AddForceEnabled(string effect)
		{
			if(!forceEnabledEffects.Contains(effect)) {
				forceEnabledEffects.Add (effect);
				// Force-enabling also puts the name into hangEffects if it is absent.
				if(!hangEffects.Contains (effect)) {
					hangEffects.Add (effect);
				}
			}
		}

		public Damage ToggleHangEffect(string effect, bool flag)
		{
			if (!flag) {
				// Each disable adds an entry and each enable removes only one. An effect disabled
				// twice stays disabled after a single enable.
				disabledEffects.Add (effect);
			} else {
				disabledEffects.Remove (effect);
				if(!hangEffects.Contains (effect)) {
					hangEffects.Add (effect);
				}
			}
			return this;
		}

		public Damage ClearHangEffects()
		{
			hangEffects.Clear ();
			return this;
		}


		public float GetResistanceDamage()
		{
			// For example, 50 damage at 20 resistance gives 40. At 150 resistance the negative
			// result is clamped to 0, and at -50 resistance the result is 75.
			float value = damageValue * (1 - resistance / 100);
			if (value < 0)
				value = 0;
			return value;
		}


		public bool IsContainInstantEffect(string name)
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				if(instantEffects[i].GetName() == name) {
					return true;
				}
			}

			return false;
		}

		public bool IsIgnoreTargetEffect(string name)
		{
			// A "*" entry ignores every name.
			return ignoreTargetEffects.IndexOf (name) > -1 || ignoreTargetEffects.IndexOf ("*") > -1;
		}

		public bool IsIgnoreTargetEffect(DamageEffect damageEffect)
		{
			foreach (string effect in ignoreTargetEffects) {
				if (damageEffect.CheckTag (effect)) {
					return true;
				}
			}

			return false;
		}

		public bool IsEffectDisabled(string effect)
		{
			// Force-enabled wins over every disable entry, including "*".
			if (forceEnabledEffects.Contains (effect))
				return false;

			foreach (string s in disabledEffects) {
				if (effect == s || s == "*") {
					return true;
				}

				// Besides exact names and "*", an entry disables an effect when it equals one of
				// the comma-separated tags in that effect's config section.
				string[] tags = ConfigDatabase.instance.GetSection ("damageeffects", effect).GetString ("tags", "").Split (new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string tag in tags) {
					if (tag == s) {
						return true;
					}
				}
			}

			return false;
		}

		public bool IsContainHangEffect(string name)
		{
			for (int i = 0; i < hangEffects.Count; i++) {
				if(hangEffects[i] == name) {
					return true;
				}
			}
			
			return false;
		}

		public bool IsContainOption(string name)
		{
			return options.ContainsKey (name);
		}

		public string GetOption(string name)
		{
			// Throws KeyNotFoundException for a missing name, so check IsContainOption first.
			return options [name];
		}

		public float GetFactorFloat(string key)
		{
			float value = 0;

			// Needs parentBlock and its sourceEntity, which are set through SetDamageBlock when
			// DamageBlock.AddDamage runs. The values are percentages: a MechMaker sum of 10 plus a
			// perk of 5 adds 0.15.
			MechMakerComponent wpmMaker = parentBlock.sourceEntity.GetComponent<MechMakerComponent> ();
			if (wpmMaker != null) {
				value += wpmMaker.GetConfigSumFloatValue (key, false) / 100;
			}

			if (parentBlock.sourceEntity is CharacterEntity) {
				value += GameController.Service<GlobalPerkService>().GetFloatValue (key) / 100;
			}
			
			return value;
		}

		public float GetSummaryFloat(string key)
		{
			// A raw sum with no percent division: weapon config, then the MechMaker total, then
			// global perks for characters only.
			float sum = 0;

			if (parentBlock.sourceWeapon != null) {
				sum += parentBlock.sourceWeapon.config.GetFloat (key, 0);
			}

			MechMakerComponent wpmMaker = parentBlock.sourceEntity.GetComponent<MechMakerComponent> ();
			if (wpmMaker != null) {
				sum += wpmMaker.GetConfigSumFloatValue (key, false);
			}

			if(parentBlock.sourceEntity is CharacterEntity) {
				sum += GameController.Service<GlobalPerkService>().GetFloatValue (key);
			}

			return sum;
		}

		public float GetFirstPriorityFloat(string key)
		{
			float value = -1;

			if (parentBlock.sourceWeapon != null) {
				value = parentBlock.sourceWeapon.config.GetFloat (key, -1);
			}

			if (value < 0) {
				MechMakerComponent wpmMaker = parentBlock.sourceEntity.GetComponent<MechMakerComponent> ();
				if (wpmMaker != null) {
					value += wpmMaker.GetConfigSumFloatValue (key, false);
				}
			}

			if(parentBlock.sourceEntity is CharacterEntity) {
				value += GameController.Service<GlobalPerkService>().GetFloatValue (key);
			}
			
			return value;
		}



		public void PassPreSend()
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				instantEffects[i].PassPreSend (this);
			}
		}

		public void PassSend()
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				instantEffects[i].PassSend (this);
			}
		}

		public void PassPreReceive()
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				instantEffects[i].PassPreReceive (this);
			}
		}

		public void PassReceive()
		{
			for (int i = 0; i < instantEffects.Count; i++) {
				instantEffects[i].PassReceive (this);
			}
		}

		public void PassDamageFactor()
		{
			float damageFactor = 1;

			// For type "fire" and MELEE, the keys are "damage", "melee_damage", "fire_damage" and
			// "fire_melee_damage". A 10 percent bonus on each gives a factor of 1.4, so 50 becomes
			// 70.
			damageFactor += GetFactorFloat ("damage");
			damageFactor += GetFactorFloat (damageSubType.ToString ().ToLower () + "_damage");
			damageFactor += GetFactorFloat (damageType + "_damage");
			damageFactor += GetFactorFloat (damageType + "_" + damageSubType.ToString ().ToLower () + "_damage");

			this.damageValue *= damageFactor;
		}

		public void PassEffectChancing()
		{
			// The loop walks a copy because effects that fail are removed from the list during it.
			InstantDamageEffect[] instants = instantEffects.ToArray ();
			for (int i = 0; i < instants.Length; i++) {
				if(!instants[i].Chance(this)) {
					instantEffects.Remove(instants[i]);
				}
			}

			// Looping directly is fine because a failed hang roll only touches disabledEffects.
			for (int i = 0; i < hangEffects.Count; i++) {
				CheckHangChance(hangEffects[i]);
			}
		}

		public void CheckHangChance(string effect)
		{
			// The roll uses the sum of the effect's general, subtype, type and type-plus-subtype
			// chance bonuses plus the base chance from its config.
			bool chance = MathfHelper.Chance(	GetSummaryFloat(effect + "_chance") + 
			                                 	GetSummaryFloat(effect + "_" + damageSubType.ToString().ToLower() + "_chance") +
			                                 	GetSummaryFloat(effect + "_" + damageType.ToLower() + "_chance") +
			                                 	GetSummaryFloat(effect + "_" + damageType.ToLower() + "_" + damageSubType.ToString().ToLower() + "_chance") +
			                                 	ConfigDatabase.instance.GetSection("damageeffects", effect).GetFloat("chance", 0)
			             );

			if (!chance) {
				ToggleHangEffect(effect, false);
			}
		}
		
		public static Damage Create(string damageType, eDamageSubType damageSubType, float damageValue) {
			// This goes through SetDamageType, so a null or empty type becomes "physics".
			return new Damage().SetDamageType(damageType).SetDamageSubType(damageSubType).SetDamageValue(damageValue);
		}
	}
}
