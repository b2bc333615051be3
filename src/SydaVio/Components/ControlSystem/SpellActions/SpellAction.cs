using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellActions
{
    // A spell a character casts from its spell slot: an action configured by the spell's section of the
    // character's spell file. Some aim first (NeedPrepare, PrepareUpdate: 1 cast, 0 go on aiming, -1 give up);
    // some take effect without an action. OnStopRunningEvent tells the slot the spell is over.
    public class SpellAction : BaseAction
    {
        public delegate void SpellActionEvent();

        public event SpellActionEvent OnStopRunningEvent;

        protected CharacterEntity characterEntity;
        protected XmlSectionAccessor config;
        protected Weapon weapon;
        protected Animator animator;
        protected Mover mover;
        protected MechMakerComponent mechMakerComponent;
        protected DamageProcessor damageProcessor;

        /// <summary>
        /// The config is the section named after the spell in the file at configPath. Components
        /// are looked up once here, so ones added to the character later are not seen.
        /// </summary>
        public SpellAction(string name, string configPath, CharacterEntity characterEntity) : base(2, false, name)
        {
            this.characterEntity = characterEntity;
            config = XmlConfigDatabase.GetConfigAccessor(configPath).GetSection(name);
            animator = characterEntity.GetComponent<Animator>();
            mover = characterEntity.GetComponent<Mover>();
            mechMakerComponent = characterEntity.GetComponent<MechMakerComponent>();
            damageProcessor = characterEntity.GetComponent<DamageProcessor>();
        }

        public string GetSoundKey()
        {
            // Falls back to the spell name when "soundKey" is absent. Callers build event names
            // from it, such as "Play_Spell_<key>_Start".
            return config.GetString("soundKey", name);
        }

        // The "self_effects" of the spell, which run out by themselves.
        public void AddSelfEffect()
        {
            DamageEffectProcessor processor = characterEntity.GetComponent<DamageEffectProcessor>();
            foreach (string effect in config.GetStringArray("self_effects"))
            {
                processor.AddEffect(effect);
            }
        }

        // The "during_effects", which last while the spell runs.
        public void AddDuringEffect()
        {
            DamageEffectProcessor processor = characterEntity.GetComponent<DamageEffectProcessor>();
            foreach (string effect in config.GetStringArray("during_effects"))
            {
                processor.AddEffect(effect);
            }
        }

        /// <summary>
        /// Reads the same "during_effects" list as AddDuringEffect, so the two calls pair up one
        /// for one.
        /// </summary>
        public void RemoveDuringEffect()
        {
            DamageEffectProcessor processor = characterEntity.GetComponent<DamageEffectProcessor>();
            foreach (string effect in config.GetStringArray("during_effects"))
            {
                processor.RemoveEffect(effect);
            }
        }

        public virtual bool NeedPrepare()
        {
            return false;
        }

        public virtual void PrepareStart()
        {
        }

        public virtual void PrepareStop()
        {
        }

        /// <summary>
        /// The default casts on the first update, so a spell that does not override NeedPrepare
        /// never aims.
        /// </summary>
        public virtual int PrepareUpdate()
        {
            return 1;
        }

        /// <summary>
        /// A subclass returning true is handled through UseWithoutAction.
        /// </summary>
        public virtual bool CanUseWithoutAction()
        {
            return false;
        }

        public virtual void UseWithoutAction()
        {
        }

        /// <summary>
        /// The base runs first, then the slot is told. The null check covers the case of no
        /// subscribers.
        /// </summary>
        public override void OnStopRunning()
        {
            base.OnStopRunning();
            if (OnStopRunningEvent != null)
            {
                OnStopRunningEvent();
            }
        }
    }
}
