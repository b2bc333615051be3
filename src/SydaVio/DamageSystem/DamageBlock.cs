/*
 * Groups the damages of one hit with its source entity, target, weapon and rage. AddDamage links
 * each damage back to the block so its bonus lookups can reach the source. Each Pass method
 * forwards to every damage whose ignorePasses flag is off, and totals are summed before or after
 * resistance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydaVio;
using SydaVio.Components.Weapons;
using SydaVio.Components.Character;
using SydaVio.Entities;
using SydaVio.Services;
using SydaVio.Core;

namespace SydaVio.DamageSystem
{
	public class DamageBlock
	{
		public GameEntity sourceEntity;
		public GameEntity targetEntity;
		public Weapon sourceWeapon;
		public List<Damage> damageList = new List<Damage>();
		public int rage;

		public string blockLabel = "BLOCK_TEXT_VALUE";
		
		public bool isEffectDamage = false;

		public override string ToString ()
		{
			// sourceEntity may be missing and prints NONE, but targetEntity must be set.
			return string.Format ("DAMAGEBLOCK FROM {0} TO {1} USING {2}\r\n{3}\r\n", sourceEntity ? sourceEntity.name : "NONE", targetEntity.name, sourceWeapon != null ? sourceWeapon.Name : "NONE", string.Join ("\n", damageList.Select (x => x.ToString ()).ToArray ()));
		}

		public DamageBlock Clone()
		{
			// Each damage is cloned and linked to the new block through AddDamage.
			DamageBlock damageBlock = new DamageBlock ();
			
			damageBlock.sourceEntity = this.sourceEntity;
			damageBlock.targetEntity = this.targetEntity;
			damageBlock.sourceWeapon = this.sourceWeapon;		
			damageBlock.rage = this.rage;

			for (int i = 0; i < damageList.Count; i++) {
				damageBlock.AddDamage(damageList[i].Clone());
			}
						
			return damageBlock;
		}
		
		public Weapon GetSourceWeapon()
		{
			return sourceWeapon;
		}
		
		public GameEntity GetSourceEntity()
		{
			return sourceEntity;
		}
		
		public GameEntity GetTargetEntity()
		{
			return targetEntity;
		}

		public float GetSummaryResistanceDamage()
		{
			// For example, damages of 50 at 20 resistance and 30 at 0 give 70 here and 80 from
			// GetSummaryPureDamage.
			float value = 0;
			for (int i = 0; i < damageList.Count; i++) {
				value += damageList [i].GetResistanceDamage ();
			}
			return value;
		}

		public float GetSummaryPureDamage()
		{
			float value = 0;
			for (int i = 0; i < damageList.Count; i++) {
				value += damageList [i].damageValue;
			}
			return value;
		}
		
		public int GetRage()
		{
			return rage;
		}
		
		public int GetDamageCount()
		{
			return damageList.Count;
		}
		
		public Damage GetDamage(int idx = 0)
		{
			// An index outside the list throws ArgumentOutOfRangeException.
			return damageList [idx];
		}
		
		public void AddDamage(Damage damage)
		{
			// Setting the back-reference first is what lets the damage's factor and chance lookups
			// reach the source entity and weapon.
			damage.SetDamageBlock (this);
			damageList.Add (damage);
		}
		
		public bool IsContainInstantEffect(string name)
		{
			for (int i = 0; i < damageList.Count; i++) {
				if(damageList[i].IsContainInstantEffect(name)) {
					return true;
				}
			}
			
			return false;
		}

		public void PassPreSend()
		{
			for (int i = 0; i < damageList.Count; i++) {

				// Every pass leaves damages marked ignorePasses unchanged.
				if(!damageList[i].ignorePasses) {
					damageList[i].PassPreSend();
				}
			}
		}

		public void PassSend()
		{
			for (int i = 0; i < damageList.Count; i++) {
				
				if(!damageList[i].ignorePasses) {
					damageList[i].PassSend();
				}
			}
		}

		public void PassPreReceive()
		{
			for (int i = 0; i < damageList.Count; i++) {
				
				if(!damageList[i].ignorePasses) {
					damageList[i].PassPreReceive();
				}
			}
		}

		public void PassReceive()
		{
			for (int i = 0; i < damageList.Count; i++) {
				
				if(!damageList[i].ignorePasses) {
					damageList[i].PassReceive();
				}
			}
		}

		public void PassEffectChancing()
		{
			for (int i = 0; i < damageList.Count; i++) {
				if(!damageList[i].ignorePasses) {
					damageList[i].PassEffectChancing();
				}
			}
		}

		public void PassDamageFactor()
		{
			for (int i = 0; i < damageList.Count; i++) {
				if(!damageList[i].ignorePasses) {
					damageList[i].PassDamageFactor();
				}
			}
		}

		public float GetSourceValueMultiplier(string key, float def = 1.0f)
		{
			// With a MechMakerComponent, the def argument is ignored and perks are added for any
			// source: a sum of 20 plus a perk of 10 gives 1.3.
			var mechMk = GetSourceEntity ().GetComponent<MechMakerComponent> ();
			if (mechMk != null) {
				float val = mechMk.GetConfigSumFloatValue (key, false);
				val += GameController.Service<GlobalPerkService>().GetFloatValue (key);
				return 1 + val / 100;
			} 

			// Without one, only characters get perks on top of def; for example, def 1 and a perk
			// of 10 give 1.1.
			if(GetSourceEntity() is SydaVio.Entities.Player.CharacterEntity) {
				def += GameController.Service<GlobalPerkService>().GetFloatValue (key) / 100;
			}

			return def;
		}
	}
}
