/*
 * A state machine for nature objects, driven by config. OnLoad reads the state names and per-state
 * settings, looks up the child objects listed for each state, restores the saved state and random
 * child index, and subscribes to day-phase changes. Entering a state shows only that state's
 * objects and fires "OnEnter". Every event, whether from health, day and night, phase or entry, is
 * looked up in config as "<state>_event_<event>" and parsed into key:value actions. Those actions
 * can schedule timers, send messages, change the state or play animations. The timer callbacks
 * message and transite carry out delayed actions, and OnSave stores the state.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using SydaVio.Components.Character;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Achievements;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.QuestSystem;
using SydaVio.Helpers;
using SydaVio.Main.Services;

using SydaVio.DamageSystem.Components;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
	public class EnviromentStateComponent : BaseComponent
	{
		public string[] stateNames;
		public int currentState = 0;
		public static class EnviromentState { public const int EnviromentState_None = 0, EnviromentState_Day = 1; }
		
		/// <summary>
		/// Each entry is a comma-separated list of child paths for the state at the same index in
		/// stateNames.
		/// </summary>
		public List<string> stateTransform = new List<string>();
		List<string> stateAction = new List<string>();
		List<bool> stateEnabled = new List<bool>();
		List<string> stateSwitchPhase = new List<string>();
		List<string> stateTake = new List<string>();
		
		List<GameObject[]> _gameObjects = new List<GameObject[]>();
		/// <summary>
		/// -1 means no random child has been chosen yet. Once chosen, the index is saved and
		/// reused.
		/// </summary>
		int randomTransformIndex = -1;
		
		TimeManagerComponent timeManagerComponent;
		
		public void InitializeGameObjects()
		{
			if(stateTransform != null)
			{
				_gameObjects = new List<GameObject[]>();
				
				for(int i = 0; i < stateTransform.Count; i++)
				{
					// Example: "Stump,Logs" gives two lookups. A path that is not found leaves a
					// null slot, so positions still match the list.
					string[] stateTransformComponent = stateTransform[i].Split(',');
					GameObject[] gameObjects = new GameObject[stateTransformComponent.Length];
					for(int j = 0; j < stateTransformComponent.Length; j++)
					{
						Transform transform = gameObject.transform.Find(stateTransformComponent[j]);
						if(transform != null)
							gameObjects[j] = transform.gameObject;
					}
					
					_gameObjects.Add(gameObjects);
				}
			}
		}
		
		void OnNatureHealthChanged(string str)
		{
			this.gameObject.SendEvent(str, Entity.GUID);
		}
		
		public void OnNatureDeath()
		{
		}
		
		public void OnFragileForce(GameEntity entity)
		{
			if (Entity.config.GetBool("isFragileable", true))
			{
				this.gameObject.SendEvent("OnFragileForce", Entity.GUID);
			}
		}

		public GameEntity lastSource;
		
		public void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
		{
			switch( state )
			{
				case HealthComponent.HEALTH_STATE.STATE_HIGH:
					OnNatureHealthChanged("OnHealthHigh"); break;
				case HealthComponent.HEALTH_STATE.STATE_NORMAL:
					OnNatureHealthChanged("OnHealthNormal"); break;
				case HealthComponent.HEALTH_STATE.STATE_LOW:
					OnNatureHealthChanged("OnHealthLow"); break;
				case HealthComponent.HEALTH_STATE.STATE_DEATH:
					// On death the burning event is sent first, then OnHealthZeroEvent goes to
					// components on this object, then the zero-health and nature-dead events, and
					// finally the tree fall, if a TreeFirComponent is present.
					DamageEffectProcessor dep = Entity.GetComponent<DamageEffectProcessor>();
					if(dep != null)
					{
						if(dep.IsEffectActive("burning",true))
						{
							this.gameObject.SendEvent("OnHealthZeroBurning", Entity.GUID);
						}
					}
					
					this.SendMessage("OnHealthZeroEvent", SendMessageOptions.DontRequireReceiver);
					
					this.gameObject.SendEvent("OnHealthZero", Entity.GUID);
					this.gameObject.SendNatureDead(Entity.GUID);
					
					TreeFirComponent treeFir = gameObject.GetComponent<TreeFirComponent>();
					if(treeFir != null)
					{
						treeFir.OnDeathTreeFirComponent(lastSource);
					}
				
				break;
			}
		}
		
		public void OnStateEvent(string mEvent)
		{
			// The order matters. Timed actions and messages use the current state's actions, and a
			// "transite" re-enters a state and fires its "OnEnter" before AnimationHandler plays
			// the animation from the first event.
			Dictionary<string, string> actions = ParseEventData( mEvent );

			if (actions == null || actions.Count == 0)
				return;

			StartMethodByTimeEvent( actions );

			SendMessageEvent( actions, mEvent );

			TransiteEvent( actions, mEvent );

			AnimationHandler( actions );
		}

		public void AnimationHandler(Dictionary<string, string> actions)
		{
			if( actions.ContainsKey("animation") )
			{
				Animator[] anim = this.GetComponentsInChildren<Animator>();
				if(anim != null)
				{
					foreach (Animator cache in anim)
						cache.CrossFadeIfExist (actions["animation"]);
				}
			}
		}
		
		public void SetTrigger(string triggerName)
		{
			Animator[] anim = this.GetComponentsInChildren<Animator>();
			if(anim != null)
			{
				foreach (Animator cache in anim)
					cache.SetTrigger(triggerName);
			}
		}

		public void OnFragile()
		{
			if (Entity.config.GetBool("isFragileable", true))
			{
				this.gameObject.SendEvent("OnFragile", Entity.GUID);
			}
		}

		public void OnFragileExit()
		{
			this.gameObject.SendEvent("OnFragileExit", Entity.GUID);
		}

		Dictionary<string, string> ParseEventData(string mEvent)
		{
			// Returns null for an empty event or when no states are loaded, so OnStateEvent does
			// nothing.
			if (string.IsNullOrEmpty (mEvent) || stateNames == null || stateNames.Length == 0)
				return null;

			// Example: with stateNames {"alive","fallen"} and currentState 0, the event "OnEnter"
			// reads the key "alive_event_OnEnter".
			string stateOption = Entity.config.GetString (stateNames [currentState] + "_event_" + mEvent );

			if( string.IsNullOrEmpty( stateOption ) )
				return null;

			string[] masteroptions = stateOption.Split(',');
			
			if (masteroptions.Length == 0)
			{
				return null;
			} 

			Dictionary<string, string> result = new Dictionary<string, string>();
			for (int i = 0; i < masteroptions.Length; i++) 
			{
				// Example: "message:Foo~bar,transite:fallen" gives {message: "Foo~bar", transite:
				// "fallen"}. Repeated keys are joined with '#', so "message:A,message:B" gives
				// "A#B".
				string[] action = masteroptions[i].Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries );

				if(action.Length == 0)
					continue;

				if(result.ContainsKey(action[0])) 
					result[action[0]] += "#" + action[1];
				else
					result.Add(action[0], action[1]);
			}

			if(result.Count == 0)
				return null;

			return result;
		}

		private void SendMessageEvent(Dictionary<string, string> actions, string mEvent)
		{
			if( actions.ContainsKey("message") )
			{
				// '#' separates several messages, and '~' separates a method name from its single
				// string argument. Example: "PlaySound~chop" calls SendMessage("PlaySound",
				// "chop").
				string[] msgs = actions[ "message" ].Split (new char[] { '#' });
				if (msgs.Length > 1) 
				{
					for (int i = 0; i < msgs.Length; i++) 
					{
						string[] msg = msgs [i].Split (new char[] { '~' });
						if(msg.Length <= 1)
						{
							gameObject.SendMessage(msg[0], SendMessageOptions.DontRequireReceiver);
						}
						if(msg.Length > 1) gameObject.SendMessage(msg[0], msg[1], SendMessageOptions.DontRequireReceiver);
					}
				} 
				else 
				{
					string[] msg = actions [ "message" ].Split (new char[] { '~' });
					if(msg.Length <= 1)
					{
						gameObject.SendMessage(msg[0], SendMessageOptions.DontRequireReceiver);
					}
					if(msg.Length > 1) gameObject.SendMessage(msg[0], msg[1], SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		public void PlayGroundFX(string effect)
		{
			gameObject.PlayGroundFX(effect, transform.position);
		}
		
		public void PlayParticles(string effect)
        {
			if( string.IsNullOrEmpty( effect ) )
            {
                return;
            }
            
            string[] effects = new string[] { effect };
		
            // Attaches the single effect from the bank named by the config key "fxBank" and then
            // detaches it right away.
            GameController.Service<FXService>().AttachEffects(gameObject, Entity.config.GetString("fxBank", ""), effects);
            GameController.Service<FXService>().DeattachEffects(gameObject, Entity.config.GetString("fxBank", ""), effects);
        }
		
		private void TransiteEvent(Dictionary<string, string>  actions, string mEvent)
		{
			if( actions.ContainsKey("transite") )
			{
				// The value "death" destroys the entity instead of changing state.
				if( actions[ "transite" ] == "death")
				{
					EntityFactory.Destroy(Entity);
				}
				else
				{
					SetStateByName( actions[ "transite" ] );
					this.SendMessage("OnStateChanged", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		private void StartMethodByTimeEvent(Dictionary<string, string> actions)
		{ 
			// Looks for the pairs "timeout"/"action", then "timeout1"/"action1", and so on up to
			// 98. It stops at the first missing pair, or at once when there is no
			// TimeManagerComponent. Example: "timeout:2.5,action:transite~fallen" calls
			// Add("transite", 2.5, "fallen", "default").
			for(int index = 0; index < 99; index++)
			{
				string batteryTimeoutName = "timeout";
				string batteryActionName = "action";
				if(index > 0)
				{
					batteryTimeoutName += index.ToString();
					batteryActionName += index.ToString();
				}
					
				if(actions.ContainsKey(batteryActionName) && actions.ContainsKey(batteryTimeoutName) && timeManagerComponent != null)
				{
					string[] tiggerData = actions[batteryActionName].Split('~');
					if(tiggerData.Length == 1)
					{
						// The invariant culture makes "2.5" parse the same way under every system
						// locale.
						timeManagerComponent.Add(tiggerData[0], float.Parse(actions[batteryTimeoutName], System.Globalization.CultureInfo.InvariantCulture), "", "default");
					}
					if(tiggerData.Length > 1)
					{
						timeManagerComponent.Add(tiggerData[0], float.Parse(actions[batteryTimeoutName], System.Globalization.CultureInfo.InvariantCulture), tiggerData[1], "default");
					}
				}
				else
				{
					return;
				}
			}
		}

		public void PlaySound(string sound)
		{
			this.transform.AudioPostEvent(sound);
		}

		public void message(TimerResult result)
		{
			// Unlike SendMessageEvent, '-' separates the method name from its argument here. The
			// timer is completed once the message has been sent.
			string[] msg = result.name.Split ('-');
			if (msg.Length == 1) gameObject.SendMessage(msg[0], SendMessageOptions.DontRequireReceiver);
			if (msg.Length > 1) gameObject.SendMessage(msg[0], msg[1], SendMessageOptions.DontRequireReceiver);
			result.Complete ();
		}
		
		public void transite(TimerResult result)
		{
			if( result.name == "death")
			{
				EntityFactory.Destroy(Entity);
			}
			else
			{
				SetStateByName( result.name );
				this.SendMessage("OnStateChanged", SendMessageOptions.DontRequireReceiver);
			}
			result.Complete();
		}

		public void DeactivateAllGameObjects()
		{
			for(int i = 0; i < _gameObjects.Count; i++)
				if(_gameObjects[i] != null)
				{
					for(int j = 0; j < _gameObjects[i].Length; j++)
					{
						if(_gameObjects[i][j] != null)
						{
							_gameObjects[i][j].SetActive(false);
						}
					}
				}
		}
		
		public void ActivateGameObject(int index)
		{
			for(int i = 0; i < _gameObjects.Count; i++)
				if(_gameObjects[i] != null)
				{
					// Only the objects in the slot for index are switched on, and all other
					// states' objects are switched off.
					bool flag = index == i;
					for(int j = 0; j < _gameObjects[i].Length; j++)
					{
						if(_gameObjects[i][j] != null)
						{
							_gameObjects[i][j].SetActive(flag);
							
							// With useRandomTransform on, every listed object's children are
							// sorted by name, and only the child at randomTransformIndex stays
							// active. Example: children "A", "B" and "C" with index 1 leave only
							// "B" on. The index is drawn once, from the child count of the first
							// object processed.
							if(Entity.config.GetBool("useRandomTransform", false) == true)
							{
								if(randomTransformIndex < 0)
								{
									randomTransformIndex = Random.Range(0, _gameObjects[i][j].transform.childCount);
								}
								Transform t = _gameObjects[i][j].transform;
								Transform[] ts = new Transform[t.childCount];
								for(int k = 0; k < t.childCount; k++)
								{
									ts[k] = t.GetChild(k);
								}
								System.Array.Sort( ts , SortHelper.SortTransformsByName );
								for(int k = 0; k < ts.Length; k++)
								{
									ts[k].gameObject.SetActive(k == randomTransformIndex);
								}
							}
						}
					}
				}
		}

		public void OnDamageReceive( SydaVio.DamageSystem.DamageBlock damageBlock )
		{
			lastSource = damageBlock.GetSourceEntity();
		}
		
		int GetNumberByName(string stateName)
		{
			// An unknown name gives 0, so it falls back to the first state.
			for(int p = 0; p < stateNames.Length; p++)
			{
				if(stateName == stateNames[p])
				{
					return p;
				}
			}
			
			return 0;
		}
		
		public void SetStateByNumber(int index)
		{
			// Does nothing when no states are configured. Otherwise the objects are activated
			// before "OnEnter" fires, so its actions see the new state's objects.
			if(stateNames.Length == 0) return;
			currentState = index;
			ActivateGameObject(currentState);
			OnStateEvent("OnEnter");
		}

		public void ChangeState(string stateName)
		{
			SetStateByName(stateName);
		}

		private void SetStateByName(string stateName)
		{
			int index = GetNumberByName(stateName);
			SetStateByNumber(index);
		}

		private void OnPhaseChange(string eventName, object[] objects)
		{
			// The day or night event fires first, then "OnPhaseChanged_" followed by the phase
			// value as text.
			if(GameController.Service<DayTimeService>().IsNight() == true)
			{
				OnStateEvent("OnNight");
			}
			else
			{
				OnStateEvent("OnDay");
			}
			
			OnStateEvent("OnPhaseChanged_" + objects[0]);
		}

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);
			
			stateNames = Entity.config.GetStringArray("state_name");
			// The default state is the last one. Example: with three names the default is "2". If
			// the text cannot be parsed, currentState becomes 0.
			string initState = Entity.config.GetString("defaultStateNumber", (stateNames.Length - 1).ToString());
			int.TryParse(initState, out currentState);
			
			stateTransform = new List<string>();
			// stateTransform is rebuilt here, and each list gets one entry per state name in the
			// same order as stateNames.
			foreach (string stateName in stateNames)
			{
				stateTransform.Add(Entity.config.GetString(stateName + "_transform", ""));
				
				stateAction.Add(Entity.config.GetString(stateName + "_action", "examine"));
			
				stateEnabled.Add(Entity.config.GetBool(stateName + "_enabled", true));
			
				stateTake.Add(Entity.config.GetString(stateName + "_take", "none"));
			
				stateSwitchPhase.Add(Entity.config.GetString(stateName + "_switch_phase", "none"));
			}

			timeManagerComponent = gameObject.GetComponent<TimeManagerComponent>();
			
			InitializeGameObjects();

			// A saved index replaces any earlier choice, so the same random child appears after
			// reloading.
			randomTransformIndex = storage.GetInt("randomTransformIndex", randomTransformIndex);

			// The saved state wins over the default, and entering it fires "OnEnter".
			SetStateByNumber(storage.GetInt("nature_state", currentState));
			
			// Subscribes to phase changes and then applies the current phase at once, so the day
			// or night events fire on load as well.
			GlobalEvents.AttachToEvent(DayTimeService.CHANGE_PHASE_KEY, OnPhaseChange);
			OnPhaseChange(null, new object[1]{GameController.Service<DayTimeService>().currentPhase});
		}
		
		public override void OnSave(SpaceStorage storage)
		{
			//state
			storage.SetInt("nature_state", currentState);
			storage.SetInt("randomTransformIndex", randomTransformIndex);
				
			// The handler is detached both here and in OnUnload.
			GlobalEvents.DetachFromEvent(DayTimeService.CHANGE_PHASE_KEY, OnPhaseChange);
		}
		
		public void ShakeCamera()
		{
			CameraEntity.current.Shake();
		}

		public override void OnUnload ()
		{
			base.OnUnload ();
			GlobalEvents.DetachFromEvent(DayTimeService.CHANGE_PHASE_KEY, OnPhaseChange);
		}

		public void Achievement(string data)
		{
			GameController.Service<AchievementService> ().ProcessEvent (data);
		}

		public void ToggleMapIcon(string data)
		{
			// "true" adds the map icon, "false" removes it, and any other value is ignored.
			if(data == "true")
				GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().AddContentFromConfig(name, transform.position, Entity.GUID);
			else if(data == "false")
				GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().Remove(Entity.GUID, true);
		}

		public void RaiseQuestEvent(string ev)
		{
			GameController.Service<QuestSystem.QuestSystem> ().ProcessEvent (ev, new string[] {Entity.GUID});
		}
	}
}
