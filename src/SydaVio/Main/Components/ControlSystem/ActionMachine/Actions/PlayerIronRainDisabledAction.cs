/*
 * Keeps the player still while "rain" weather is running. It is built with priority 1000, stops
 * the mover on start and on stop, and finishes on the first Update where the weather service
 * reports any other running weather name.
 */
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem.ActionMachine;

namespace SydaVio.Main.Components.ControlSystem.ActionMachine.Actions
{
	public class PlayerIronRainDisabledAction : BaseAction
	{
		private readonly Mover _mover;
		private readonly Animator _animator;

		public PlayerIronRainDisabledAction(GameEntity entity) : base(1000, false, "iron_rain_disabled")
		{
			_animator = entity.GetComponent<Animator>();
			_mover = entity.GetComponent<Mover>();
		}

		public override void OnStartRunning()
		{
			base.OnStartRunning();

			_mover.Stop();
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			_mover.Stop();
		}

		public override bool Update()
		{
			return GameController.Service<WeatherService>().GetRunningWeatherName() != "rain";
		}
	}
}
