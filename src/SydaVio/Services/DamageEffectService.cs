/*
 * Builds entity effect objects from the "entityEffects" config table, where each effect's
 * "assembly" string picks the class to construct. Init loads the table, so it has to run before
 * either CreateEffect overload. The ref DamageData overload also knows DamageDataMessageEffect and
 * returns null for unknown strings. The target overload knows SpeedModifierEffect instead, and for
 * other strings tries to load the class by name through CodeLoader.
 */
using SydaVio.Core;
using System;

namespace SydaVio.Services
{
	public class DamageEffectService : BaseService
	{
		private IniDataAcessor table;

		public override void Init()
		{
			base.Init();
			this.table = ConfigDatabase.instance.GetTable("entityEffects");
		}
		/// <summary>
		/// Reads straight from ConfigDatabase rather than the cached table, so it does not depend
		/// on Init.
		/// </summary>
		public float GetEffectFloat(string effect, string param, float def = 0f)
		{
			return ConfigDatabase.instance.GetSection("entityEffects", effect).GetFloat(param, def);
		}
		public EntityEffect CreateEffect(string effect, ref DamageData damageData)
		{
			// A missing assembly key yields "", which matches no case and returns null.
			switch (table.GetString(effect, "assembly", ""))
			{
				case "SydaVio.Components.Damage.Effects.DamageDataMessageEffect":
					// Only this effect receives the damage data, passed on by reference.
					return new DamageDataMessageEffect(effect, ref damageData);
				case "SydaVio.Components.Damage.Effects.AnyEffectIgnoreEffect":
					return new AnyEffectIgnoreEffect(effect);
				case "SydaVio.Components.Damage.Effects.ResistanceEffect":
					return new ResistanceEffect(effect);
				case "SydaVio.Components.Damage.Effects.SendDamgeDataPerSecond":
					return new SendDamgeDataPerSecond(effect);
				case "SydaVio.Components.Damage.Effects.SetHpPerSecond":
					return new SetHpPerSecond(effect);
				case "SydaVio.Components.Damage.Effects.SummaryEffect":
					return new SummaryEffect(effect);
				case "SydaVio.Components.Damage.Effects.ReturnAtDamageEffect":
					return new ReturnAtDamageEffect(effect);
				case "SydaVio.Components.Damage.Effects.DamageSendedEffect":
					return new DamageSendedEffect(effect);
				case "SydaVio.Components.Damage.Effects.DamageSendAddEffect":
					return new DamageSendAddEffect(effect);
				default:
					return null;
			}
		}
		public EntityEffect CreateEffect(string effect, GameEntity target)
		{
			string assembly = table.GetString(effect, "assembly", "");
			switch (assembly)
			{
				case "SydaVio.Components.Damage.SpeedModifierEffect":
					return new SpeedModifierEffect(effect, target);
				case "SydaVio.Components.Damage.Effects.AnyEffectIgnoreEffect":
					return new AnyEffectIgnoreEffect(effect);
				case "SydaVio.Components.Damage.Effects.ResistanceEffect":
					return new ResistanceEffect(effect);
				case "SydaVio.Components.Damage.Effects.SendDamgeDataPerSecond":
					return new SendDamgeDataPerSecond(effect);
				case "SydaVio.Components.Damage.Effects.SetHpPerSecond":
					return new SetHpPerSecond(effect);
				case "SydaVio.Components.Damage.Effects.SummaryEffect":
					return new SummaryEffect(effect);
				case "SydaVio.Components.Damage.Effects.ReturnAtDamageEffect":
					return new ReturnAtDamageEffect(effect);
				case "SydaVio.Components.Damage.Effects.DamageSendedEffect":
					return new DamageSendedEffect(effect);
				case "SydaVio.Components.Damage.Effects.DamageSendAddEffect":
					return new DamageSendAddEffect(effect);
				default:
					// Any exception from loading or constructing is swallowed. A class that cannot
					// be found, or that lacks a constructor taking one string, therefore gives
					// null.
					try
					{
						Type type = CodeLoader.instance.LoadClass(assembly);
						if (type != null)
						{
							return Activator.CreateInstance(type, new object[]
							{
								effect
							}) as EntityEffect;
						}
					}
					catch (Exception)
					{
					}
					return null;
			}
		}
	}
}
