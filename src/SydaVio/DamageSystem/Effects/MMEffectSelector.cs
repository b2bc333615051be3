/*
 * Waits out a configured start delay while filling a body sensor gauge. It then re-adds each
 * effect named in a string array on the entity's MechMakerComponent and remembers the new
 * instances. The constructor reads sensorTag, Start reads the delay, and Update runs the
 * countdown. Stop gives any added effect whose timeout is not positive a configured one, then
 * empties and hides the sensor.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Entities.Enemies;

namespace SydaVio.DamageSystem.Effects
{
	public class MMEffectSelector : DamageEffect
	{
		/// <summary>
		/// Effects created at the swap; Stop walks this list to give them a timeout.
		/// </summary>
		List<DamageEffect> addedEffects = new List<DamageEffect>();
		float startTimeout = 0f;
		float originalStartTimeout = 0f;
		string sensorTag = null;

		public MMEffectSelector(string name) : base(name)
		{
			sensorTag = ConfigDatabase.instance.GetSection("damageeffects", name).GetString("sensorTag", "");
		}

		public override void Start(Components.DamageEffectProcessor effectProcessor)
		{
			base.Start(effectProcessor);
			addedEffects.Clear();
			startTimeout = ConfigDatabase.instance.GetSection("damageeffects", name).GetFloat("startTimeout", 0f);
			originalStartTimeout = startTimeout;
		}

		public override void Stop()
		{
			base.Stop();
			foreach (DamageEffect pair in addedEffects)
			{
				if (pair != null && pair.timeout <= 0)
				{
					pair.timeout = ConfigDatabase.instance.GetSection("damageeffects", name).GetFloat("timeout", 1f);
				}
			}
			
			if(!string.IsNullOrEmpty(sensorTag))
			{
				GameController.Service<BodySensorService>().UpdateSensor(sensorTag, 0f);
				GameController.Service<BodySensorService>().HideSensor();
			}
		}

		public override bool Update()
		{
			if (startTimeout >= 0f)
			{
				startTimeout -= Time.deltaTime;

				if (!string.IsNullOrEmpty(sensorTag))
					GameController.Service<BodySensorService>().UpdateSensor(sensorTag, 1f - Mathf.Clamp(startTimeout, 0f, 100) / originalStartTimeout);

				// Runs only on the frame the countdown first goes negative; later frames take the
				// else branch.
				if (startTimeout < 0)
				{
					AudioHelper.PostEvent("Play_ClimateChange_Mech");

					MechMakerComponent c = effectProcessor.Entity.GetComponent<MechMakerComponent>();
					if (c != null)
					{
						string[] effects = c.GetStringArray(ConfigDatabase.instance.GetSection("damageeffects", name).GetString("name", ""));
						foreach (string str in effects)
						{
							// Each named effect is removed, then added afresh, and the returned
							// instance is recorded for Stop.
							effectProcessor.RemoveEffect(str);
							addedEffects.Add(effectProcessor.AddEffect(str));
						}
					}
				}
			}
			else
			{
				GameController.Service<BodySensorService>().UpdateSensor(sensorTag, 1f);
			}

			return false;
		}
	}
}
