/*
 * Applies a percentage speed multiplier to the entity's Mover only while the player's room group
 * is one of the configured biom names, adding or removing it as the player moves between groups.
 * The enabled flag makes the add and remove happen once per transition rather than every frame.
 * Stop removes the multiplier unconditionally.
 */
using System;
using SydaVio.Components;
using SydaVio.Components.Avoiding;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using UnityEngine;
namespace SydaVio.DamageSystem.Effects
{
    public class EffectSpeedAffectorBiom : DamageEffect
    {
        private float value;

        private Mover mover;

        private string[] bioms;

        private bool enabled = false;

        public EffectSpeedAffectorBiom(string name) : base(name)
        {
            unique = false;
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            // Example: value 25 gives a multiplier of 1.25.
            value = 1f + GetFloat("value") / 100f;

            mover = effectProcessor.Entity.GetComponent<Mover>();

            bioms = GetString("biom", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            this.enabled = false;
        }

        public override bool Update()
        {
            // The room group is read from the player entity, not from the entity carrying the
            // effect.
            string current = GameController.instance.playerEntity.GetRoomGroup();

            if (Array.IndexOf(bioms, current) > -1)
            {
                if (!enabled)
                {
                    enabled = true;

                    if (mover != null)
                    {
                        mover.AddSpeedAffector(name, value);
                    }
                }
            }
            else if (enabled)
            {
                enabled = false;

                if (mover != null)
                {
                    mover.RemoveSpeedAffector(name);
                }
            }

            return base.Update();
        }

        public override void Stop()
        {
            base.Stop();

            if (mover != null)
            {
                mover.RemoveSpeedAffector(name);
            }
        }

    }
}
