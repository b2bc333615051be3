/*
 * Builds plain-text stat summaries for weapons, mech details and mechs from configuration
 * sections, one "Label: value" line per stat. Weapon and mech data come from the "heroes"
 * configuration keyed by name, detail data from MechDetailService, and effect chances combine
 * values from the section with DamageEffectService defaults. Every method only reads configuration
 * and returns a new string.
 */
using System.Collections.Generic;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;
using System.Text;

namespace SydaVio.Helpers
{
	public static class CharacterInfoBuilder
	{
		public static string BuildWeaponMeleeInfo(Weapon weapon)
		{
			var config = ConfigDatabase.instance.GetSection("heroes", weapon.Name);
			// Damage is the base "damage" times a per-attack multiplier that defaults to 1, so
			// damage 10 with damages_0 absent prints 10, and with damages_1 = 1.5 the strong line
			// prints 15.
			var normalDamage = config.GetFloat("damage") * config.GetFloat("damages_0", 1);
			var strongDamage = config.GetFloat("damage") * config.GetFloat("damages_1", 1);
			var rage = config.GetFloat("rage_0");
			var range = config.GetFloat("range");
			// Effect lists are comma-separated names with empty entries dropped, so an absent or
			// empty effects_0 leaves only the appended "critical".
			var effectiveNormal = config.GetString("effects_0", "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
			effectiveNormal.Add("critical");
			var effectiveStrong = config.GetString("effects_1", "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
			effectiveStrong.Add("critical");
			
			var effect_chances = new Dictionary<string, float>();
			var criticalChance = config.GetFloat("critical_chance", 0f);
			// This value stays in force for "critical": the loop below asks again for
			// critical_chance with the service default, but the section caches this first lookup
			// made with default 0, so an absent key keeps 0.
			effect_chances.Add("critical", criticalChance);
		
			// A chance set on this section overrides the service-wide chance for the effect; the
			// indexer, not Add, lets an effect named in both lists or equal to "critical"
			// overwrite its entry instead of throwing.
			effectiveNormal.ForEach(x=>
			{
				var val = GameController.Service<DamageEffectService>().GetEffectFloat(x, x + "_chance", 0);
				effect_chances[x] = config.GetFloat(x + "_chance", val);
			});
			effectiveStrong.ForEach(x=>
			{
				var val = GameController.Service<DamageEffectService>().GetEffectFloat(x, x + "_chance", 0);
				effect_chances[x] = config.GetFloat(x + "_chance", val);
			});
		
			var render = new StringBuilder();
			render.AppendLine("Normal damage: "+normalDamage);
			render.AppendLine("Strong damage: "+strongDamage);
			// Effects are printed in list order, so the appended "critical" always comes last in
			// each group.
			effectiveNormal.ForEach(x=>
			{
				render.AppendLine("Normal effect: "+x+"("+effect_chances[x]+")");
			});
			effectiveStrong.ForEach(x=>
			{
				render.AppendLine("Strong effect: "+x+"("+effect_chances[x]+")");
			});
			render.AppendLine("Range:" + range);
			render.AppendLine("Rage:" + rage);
			return render.ToString();
		}

		public static string BuildWeaponShootInfo(Weapon weapon)
		{
			var config = ConfigDatabase.instance.GetSection("heroes", weapon.Name);
			var normalDamage = config.GetFloat("damage") * config.GetFloat("damages_0", 1);
			var rage = config.GetFloat("rage_0");
			var reloading = config.GetFloat("reloadingTimeout");
			var effectiveNormal = config.GetString("effects_0", "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
			effectiveNormal.Add("critical");
			
			var effect_chances = new Dictionary<string, float>();
			var criticalChance = config.GetFloat("critical_chance", 0f);
			effect_chances.Add("critical", criticalChance);
		
			effectiveNormal.ForEach(x=>
			{
				var val = GameController.Service<DamageEffectService>().GetEffectFloat(x, x + "_chance", 0);
				effect_chances[x] = config.GetFloat(x + "_chance", val);
			});

			var render = new StringBuilder();
			render.AppendLine("Normal damage: "+normalDamage);
			effectiveNormal.ForEach(x=>
			{
				render.AppendLine("Normal effect: "+x+"("+effect_chances[x]+")");
			});
			// Speed is the inverse of the reload timeout, e.g. reloadingTimeout 0.5 prints 2; with
			// the key absent the timeout is 0 and float division prints Infinity.
			render.AppendLine("Speed:" + (1f/reloading ));
			render.AppendLine("Rage:" + rage);
			return render.ToString();
		}

		public static string BuildDetailInfo(MechDetail mechDetail)
		{
			var detailConfig = GameController.Service<MechDetailService>().GetConfig(mechDetail.type, mechDetail.sub_type, mechDetail.name);
			var builder = new StringBuilder();
			builder.AppendLine("Detail: "+mechDetail.name);
			builder.AppendLine("HP: "+detailConfig.GetFloat("hp", 1));
			builder.AppendLine("SPEED: "+detailConfig.GetFloat("speed_scale", 1));
			builder.AppendLine("RAGE MUL: "+detailConfig.GetFloat("rage_mul", 0));
			builder.AppendLine("SHOOT RAGE MUL: "+detailConfig.GetFloat("shoot_rage_mul", 0));
			builder.AppendLine("MELEE RAGE MUL: "+detailConfig.GetFloat("melee_rage_mul", 0));
			builder.AppendLine("SPELL RECHARGE TIMEOUT: "+detailConfig.GetFloat("recharge_timeout", 0));
			builder.AppendLine("PUNCH SPEED: "+detailConfig.GetFloat("punch_speed", 0));

			// Effect names are the val attributes of the child elements of "effect", and
			// "critical" is added so its chances are always listed.
			var effect = detailConfig.GetStringArray("effect").ToList();
			effect.Add("critical");
			for (var i=0; i < effect.Count; i++)
			{
				// Each effect has three separate chance keys, the plain name and its melee_ and
				// shoot_ prefixed variants, all defaulting to 0.
				var normalChance = detailConfig.GetFloat(effect[i] + "_chance", 0);
				var meleeChance = detailConfig.GetFloat("melee_" + effect[i] + "_chance", 0);
				var shootChance = detailConfig.GetFloat("shoot_" + effect[i] + "_chance", 0);
				builder.AppendLine("Effect:"+effect[i]);
				builder.AppendLine("Chance normal:"+normalChance);
				builder.AppendLine("Chance melee:"+meleeChance);
				builder.AppendLine("Chance shoot:"+shootChance);
			}
			return builder.ToString();
		}

		public static string BuildMechInfo(string mechName)
		{
			// Only the move speed is reported, 0 when moverSpeed is absent.
			var config = ConfigDatabase.instance.GetSection("heroes", mechName);
			var builder = new StringBuilder();
			builder.AppendLine("Move speed: "+config.GetFloat("moverSpeed", 0));

			return builder.ToString();
		}
	}
}
