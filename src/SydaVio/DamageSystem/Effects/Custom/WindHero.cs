/*
 * Slows the entity while the weather service reports the "cold wind" weather. Every 0.2 s it
 * either registers a 0.7 speed multiplier under the effect's name and sets move type 2, or removes
 * that multiplier and resets the move type. Stop undoes both.
 */
using SydaVio.Components.Avoiding;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using UnityEngine;
namespace SydaVio.DamageSystem.Effects.Custom
{
    public class WindHero : DamageEffect
    {
        private float checkTimeout;
        private float checkTimeoutMax = 0.2f;

        private string[] effects;

        private WeatherService weatherService;
        private IMover mover;

        public WindHero(string name)
            : base(name)
        {
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            // The service and the mover are looked up once at start and reused by every check.
            weatherService = GameController.Service<WeatherService>();
            mover = effectProcessor.Entity.GetComponent<IMover>();
        }

        public override bool Update()
        {
            // checkTimeout starts at 0, so the weather check already runs on the first Update.
            checkTimeout -= Time.deltaTime;

            if (checkTimeout < 0)
            {
                checkTimeout = checkTimeoutMax;

                OnApply();
            }

            return base.Update();
        }

        public override void Stop()
        {
            (mover as CharacterMover).RemoveSpeedAffector(this.name);
            mover.ResetMoveType();

            base.Stop();
        }

        public void OnApply()
        {
            if (weatherService.GetRunningWeatherName() == "cold wind")
            {
                (mover as CharacterMover).AddSpeedAffector(this.name, 0.7f);
                mover.SetMoveType(2f);
            }
            else
            {
                (mover as CharacterMover).RemoveSpeedAffector(this.name);
                mover.ResetMoveType();
            }
        }
    }
}
