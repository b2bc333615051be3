/*
 * Weather classes driven by game time. BaseWeather parses timing, room group, day phases and
 * player effects from XML, and decides when a weather may start, when its time is up and when it
 * must be cancelled. FXWeather adds a visual effect attached to the player and start/stop sound
 * events. FXStormWeather adds periodic lightning strikes that deal weapon damage around a point
 * near the player or near a random tree or enemy. Start and Stop call the base class first, and
 * each Update returns the base result, so the duration check applies to every subclass.
 */
using System.Xml;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.Helpers;
using SydaVio.Components.Character;
using System.Collections.Generic;
using SydaVio.DamageSystem.Components;

namespace SydaVio.Services.Weather
{
    public class FXStormWeather : FXWeather
    {
        private Weapon m_Weapon;

        // radius ogo spawnbolt c red
        private float m_SpawnRadius = 20;

        // timer 4 spawnbolt
        private float m_SpawnTimeout = 5;

        private float m_CurrentSpawnTimeout = 5;

        private string m_BankPath = "data/config/weapons/weather/bank.xml";
        private string m_WeaponName = "LightningBolt";

        // Player Hit
        private float m_PlayerHitChance = 100; // %

        private float m_Brightness = 0.8f; //svet na regione

        private string m_SensorTag = "WET";

        public FXStormWeather(XmlNode node) : base(node)
        {
            m_PlayerHitChance = node.GetFloatAttribute("playerHitChance", 0);
            m_Brightness = node.GetFloatAttribute("brightness", 0.8f);
            m_SpawnTimeout = node.GetFloatAttribute("spawnBoltTimeout", 5);
            // The config default of empty replaces the field's "WET" tag, and an empty tag
            // switches the body sensor calls off. The hit chance likewise defaults to 0 here.
            m_SensorTag = node.GetStringAttribute("sensorTag", "");
        }

        public override void Start()
        {
            base.Start();
            // The weapon is built on the first Start from the "LightningBolt" section of the
            // weather weapon bank, with GameController.instance.god as owner, and later runs reuse
            // it.
            if (m_Weapon == null)
            {
                m_Weapon = new Weapon(XmlConfigDatabase.GetConfigAccessor(m_BankPath).GetSection(m_WeaponName), GameController.instance.god);
            }
            m_CurrentSpawnTimeout = m_SpawnTimeout;
            GameController.Service<LightController>().brightness = m_Brightness;
        }

        public override void Stop()
        {
            base.Stop();
            if (!string.IsNullOrEmpty(m_SensorTag))
            {
                GameController.Service<BodySensorService>().HideSensor();
            }
            GameController.Service<LightController>().brightness = 1;
        }

        public override bool Update()
        {
            // The sensor is refreshed on every update, even while paused, and hidden again in
            // Stop.
            if (!string.IsNullOrEmpty(m_SensorTag))
            {
                GameController.Service<BodySensorService>().UpdateSensor(m_SensorTag, 1);
            }

            if (!GameController.isPaused)
            {
                m_CurrentSpawnTimeout -= GameController.Service<WeatherService>().GetUpdateStep();
                if (m_CurrentSpawnTimeout < 0)
                {
                    m_CurrentSpawnTimeout = m_SpawnTimeout;
                    SpawnEntity();
                }
            }
            return base.Update();
        }

        public void SpawnEntity()
        {
            Vector3 playerPos = GameController.instance.playerEntity.cachedTransform.position;
            Vector3 spawnDirection = Random.insideUnitSphere;
            spawnDirection.y = 0;
            spawnDirection.Normalize();

            float playerHitChance = m_PlayerHitChance;

            MechMakerComponent playerComp = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<MechMakerComponent>();
            if (playerComp != null)
            {
                playerHitChance += playerComp.GetConfigSumFloatValue("storm_hit_chance", false);
            }

            bool autoaim = false;
			playerHitChance += GameController.Service<GlobalPerkService>().GetFloatValue("storm_hit_chance", 0);
			autoaim = MathfHelper.Chance(playerHitChance);
            if (playerComp == null) autoaim = false;

            // The strike point is placed relative to the weapon's radius. With an attack distance
            // of 4 and the default spawn radius of 20, a direct hit lands 0 to 3.9 from the
            // player, inside the blast. A miss lands 4.1 to 20 away, outside it before any
            // retargeting.
            float spawnDistance = autoaim ? UnityEngine.Random.Range(0, m_Weapon.GetAttackDistance() - 0.1f) : UnityEngine.Random.Range(m_Weapon.GetAttackDistance() + 0.1f, m_SpawnRadius);

            playerPos += spawnDirection * spawnDistance;

            if (!autoaim)
            {
                // A miss is moved onto a random non-npc tree or enemy within 10 of the offset
                // point, when one exists.
                var entities = RaycastHelper.GetEntitiesInRadiusByTypes(playerPos, new string[] { "Tree", "Enemy" }, 10);
                var filterEntity = new List<GameEntity>();
                foreach (var item in entities) {
                    if (!item.CheckType("npc")) {
                        filterEntity.Add(item);
                    }
                }
                if (filterEntity.Count > 0) {
                    playerPos = filterEntity[Random.Range(0, filterEntity.Count)].cachedTransform.position;
                }
            }

            playerPos.y = GameController.instance.worldFacade.GetHeight(playerPos);

            // The flash and thunder play at the strike point whether or not anything is hit.
            FXManager.current.PlayFX("FX_LightningBolt", playerPos, Quaternion.identity, 1);

            AudioHelper.PostEvent("Play_Weather_Thunder");
            
            DamageBlock damageBlock = m_Weapon.GetDamageBlock();
            GameEntity[] entitiesInRadius = RaycastHelper.GetEntitiesInRadius(playerPos, m_Weapon.GetAttackDistance());
            foreach (GameEntity item in entitiesInRadius)
            {
                if (InteractionHelper.IsAttackable(item))
                {
                    DamageProcessor processor = item.GetComponent<DamageProcessor>();
                    if (processor != null)
                    {
                        // The target is set on the shared block before cloning. Each clone
                        // therefore carries its own target, and the player effects added below
                        // stay off the shared block.
                        damageBlock.targetEntity = item;

                        var finalDamageBlock = damageBlock.Clone();

                        // The player also receives the hang effects listed under "storm_effect" in
                        // its MechMakerComponent config, added once to this hit.
                        if (item.gameObject.IsPlayer())
                        {
                            var playerConfig = item.GetComponent<MechMakerComponent>();
                            string[] playerEffects = playerConfig.GetStringArray("storm_effect");

                            finalDamageBlock.GetDamage().AddHangEffectsOnce(playerEffects);
                        }

                        processor.ReceiveDamage(finalDamageBlock);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the timing and placement rules shared by all weathers. An instance alternates between
    /// Start and Stop, and the gap after each Stop is the delay drawn in the constructor.
    /// </summary>
    public class BaseWeather
    {
        public bool isRunning = false;
        public string name = "";
        protected float minDelay = 0f;
        protected float maxDelay = 0f;
        protected DayTimeService.ePhase[] phases;
        protected string group = "";
        protected float minTime = 0f;
        protected float maxTime = 0f;

        protected float m_Timeout = 0;
        protected float m_StartTime;
        protected float m_StopTime;
        protected float m_Delay;

        protected string[] m_Effects;

        public float WaterLevelProgressSpeed;

        public BaseWeather(XmlNode node)
        {
            minDelay = node.GetFloatAttribute("minDelay", 0);
            maxDelay = node.GetFloatAttribute("maxDelay", 0);
            group = node.GetStringAttribute("group", "");

            minTime = node.GetFloatAttribute("minTime", 0);
            maxTime = node.GetFloatAttribute("maxTime", 0);
            name = node.GetStringAttribute("name", "");
            WaterLevelProgressSpeed = node.GetFloatAttribute("waterLevelProgressSpeed", 0);

            // An empty effectsPlayer attribute yields a single empty name, which
            // SetFxToActivePlayer skips.
            m_Effects = node.GetStringAttribute("effectsPlayer", "").Trim().Split(',');

            string phasesStr = node.GetStringAttribute("phases", "");
            // Phases are '|'-separated enum names. Enum.Parse throws on an unknown name, and an
            // empty list allows every phase.
            string[] phasesArr = phasesStr.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            phases = new DayTimeService.ePhase[phasesArr.Length];
            for (var i = 0; i < phasesArr.Length; i++)
            {
                phases[i] = (DayTimeService.ePhase)System.Enum.Parse(typeof(DayTimeService.ePhase), phasesArr[i]);
            }

            // Treating creation time as a stop makes the first run wait the delay too. m_Delay is
            // drawn once here, so every later gap uses the same value.
            m_StopTime = GameController.instance.gameTime;

            m_Delay = Random.Range(minDelay, maxDelay);
        }

        public virtual bool IsNeedToCanceling()
        {
            var playerPosX = GameController.instance.playerEntity.cachedTransform.position.x;
            var playerPosZ = GameController.instance.playerEntity.cachedTransform.position.z;
            // Cancellation is requested only when the player stands in a room of a different
            // group; outside any room the weather keeps running.
            var _playerRoom = GameController.instance.worldFacade.roomDistribution.GetRoom(playerPosX, playerPosZ);
            if (_playerRoom != null) {
                var _roomGroup = _playerRoom.GetGroup();
                // if we have changed group
                if (_roomGroup != group) {
                    return true;
                }
            }

            return false;
        }

        public virtual bool IsNeedToExecute()
        {
            // Blocks until the delay has passed since the last stop: stopped at 100 with a delay
            // of 30, it may start from 130. It also needs a player, a matching room group when the
            // player is in a room, and, if phases are listed, the current day phase among them.
            if (GameController.instance.gameTime - m_Delay < m_StopTime || GameController.instance.playerEntity == null)
            {
                return false;
            }

            var playerPosX = GameController.instance.playerEntity.cachedTransform.position.x;
            var playerPosZ = GameController.instance.playerEntity.cachedTransform.position.z;
            var _playerRoom = GameController.instance.worldFacade.roomDistribution.GetRoom(playerPosX, playerPosZ);
            if (_playerRoom != null) {
                var _roomGroup = _playerRoom.GetGroup();
                // if group is not suitable
                if (_roomGroup != group) {
                    return false;
                }
            }

            

            if (phases != null && phases.Length > 0 && 
                System.Array.IndexOf(phases, GameController.Service<DayTimeService>().currentPhase) < 0)
            {
                return false;
            }
            return true;
        }

        public virtual void Start()
        {
            // m_StartTime holds the moment the run ends: game time plus a duration drawn between
            // minTime and maxTime.
            m_Timeout = Random.Range(minTime, maxTime);
            m_StartTime = GameController.instance.gameTime + m_Timeout;
            isRunning = true;

            SetFxToActivePlayer();
        }

        public void SetFxToActivePlayer()
        {
            var _player = GameController.instance.playerEntity;
            var _playerManager = _player.GetComponent<PlayerManager>();
            // Effects go to the slot GetSlot returns for -1; a missing slot or effect processor
            // leaves the player unaffected.
            var activeSlot = _playerManager.GetSlot(-1);

            if (activeSlot == null) return;
            var _effectProc = activeSlot.GetComponent<DamageEffectProcessor>();
            if (_effectProc != null && m_Effects != null)
            {
                for (var i = 0; i < m_Effects.Length; i++)
                {
                    if (!string.IsNullOrEmpty(m_Effects[i]))
                    {
                        _effectProc.AddWeatherEffect(m_Effects[i]);
                    }
                }
            }
        }

        public void RemoveFxToActivePlayer()
        {
            // Removal covers slots 0 to 3, not only the slot that got the effects in Start.
            for (var slotIndex = 0; slotIndex < 4; slotIndex++)
            {
                var _player = GameController.instance.playerEntity;
                var _playerManager = _player.GetComponent<PlayerManager>();
                var activeSlot = _playerManager.GetSlot(slotIndex);

                if (activeSlot == null) continue;
                var _effectProc = activeSlot.GetComponent<DamageEffectProcessor>();
                if (_effectProc != null)
                {
                    for (var i = 0; i < m_Effects.Length; i++)
                    {
                        _effectProc.RemoveEffect(m_Effects[i]);
                    }
                }
            }
        }

        public virtual bool Update()
        {
            // Becomes true once game time passes the end moment set in Start.
            return m_StartTime < GameController.instance.gameTime;
        }

        public virtual void Stop()
        {
            isRunning = false;
            // Recording the stop time restarts the delay that IsNeedToExecute counts.
            m_StopTime = GameController.instance.gameTime;
            
            RemoveFxToActivePlayer();
        }

        public virtual bool Canceling()
        {
            return true;
        }
    }

    /// <summary>
    /// Attaches the fx named in config from fxBank to the player object while running. With a
    /// soundKey of "Rain", Start and Stop post "Play_Weather_Rain_Start" and
    /// "Play_Weather_Rain_Stop".
    /// </summary>
    public class FXWeather : BaseWeather
    {
        private string fxName;
        private string fxBank;
        private string soundKey;

        public FXWeather(XmlNode node) : base(node)
        {
            fxName = node.GetStringAttribute("fx", "");
            fxBank = node.GetStringAttribute("fxBank", "");
            soundKey = node.GetStringAttribute("soundKey", "");
        }

        public override void Start()
        {
            base.Start();

            if (!string.IsNullOrEmpty(soundKey))
            {
                AudioHelper.PostEvent("Play_Weather_" + soundKey + "_Start");
            }

            GameController.Service<FXService>().AttachEffects(GameController.instance.playerEntity.gameObject, fxBank, new string[] { fxName });
        }

        public override void Stop()
        {
            base.Stop();

            if (!string.IsNullOrEmpty(soundKey))
            {
                AudioHelper.PostEvent("Play_Weather_" + soundKey + "_Stop");
            }

            GameController.Service<FXService>().DeattachEffects(GameController.instance.playerEntity.gameObject, fxBank, new string[] { fxName });
        }
    }
}
