/*
 * Loads the weather definitions named in the world configuration, creating each one from the class
 * named in its XML, and every half second tracks one running weather. While a weather runs, Update
 * advances it and stops it when it reports that it is finished or needs canceling. Otherwise, if
 * weather is enabled, Update starts the first definition in file order that asks to execute. A
 * console panel can disable weather, stop it, or start any definition by hand.
 */
using System;
using System.Xml;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.Services.Weather;
using SydaVio.WorldGenerator.Containers;
using UnityEngine;

namespace SydaVio.Services
{
	public class WeatherService : BaseService
	{
		public const bool debug = false;
		
		public Weather.BaseWeather[] loadedWeathers; 
		
		private BaseWeather runningWeather;
		
		public const float updateStep = 0.5f;
		
		/// <summary>
		/// Starts at 0, so the first Update does its work immediately.
		/// </summary>
		private float m_UpdateTimeout;
		private float waterLevelRegressSpeed = 0f;
		
		/// <summary>
		/// Cleared by the console toggle. While false, no new weather is started, though one
		/// already running keeps being updated.
		/// </summary>
		private bool isWeatherUpdated = true;
		
		public WeatherService()
		{
			var doc = new XmlDocument();
			doc.XmlResolver = new XmlDummyResolver();
			
			doc.Load(PathUtils.GetPath(GameController.instance.worldFacade.worldConfig.weatherConfig));
			
			var generalSettings = doc.DocumentElement.SelectSingleNode("weatherSettings");
			
			if(generalSettings != null)
			{
				waterLevelRegressSpeed = generalSettings.GetFloatAttribute("waterLevelRegressSpeed", 0.1f);
			}
			
			var nodes = doc.DocumentElement.SelectNodes("weather");
			
			loadedWeathers = new BaseWeather[nodes.Count];
			
			int i = 0;
			
			foreach(XmlNode node in nodes)
			{
				string val = node.GetStringAttribute("class");
				
				// The class attribute names a type loaded through CodeLoader, which must have a
				// constructor taking the XmlNode. A type that is not a BaseWeather leaves a null
				// entry.
				var t = CodeLoader.instance.LoadClass(val);
				
				var instance = Activator.CreateInstance(t, new object[]{node});
				
				var bw = instance as BaseWeather;
				
				loadedWeathers[i] = bw;
				
				i++;
			}
			
			SydaVio.Main.Helpers.MegaConsole.AddFunc("Weather Controller", MegaConsole, null);

            GlobalEvents.AttachToEvent("ON_CHARACTER_CHANGED", CharacterChanged);
		}

        /// <summary>
        /// Moves the effects of the first running weather to the newly active player by removing
        /// them and applying them again.
        /// </summary>
        private void CharacterChanged(string event_name, object[] param)
        {
            for (var i = 0; i < loadedWeathers.Length; i++)
            {
                if (loadedWeathers[i].isRunning)
                {
                    loadedWeathers[i].RemoveFxToActivePlayer();
                    loadedWeathers[i].SetFxToActivePlayer();
                    break;
                }
            }
        }

        public BaseWeather GetRunningWeather()
		{
			return runningWeather;
		}
		
		public override bool NeedUpdate ()
		{
			return true;
		}
		
		public float GetUpdateStep()
		{
			return updateStep;
		}
		
		public override void Update ()
		{
			m_UpdateTimeout -= Time.deltaTime;
			
			if (m_UpdateTimeout > 0.0f)
				return;
			
			m_UpdateTimeout = updateStep;
			
			// Picks up a weather started outside Update, for example from the console.
			for (int i = 0; i < loadedWeathers.Length; i++)
			{
				if (loadedWeathers[i].isRunning)
				{
					runningWeather = loadedWeathers[i];
					break;
				}
			}
			
			
			if (runningWeather != null)
			{
				// A true result from the weather's own Update means it has finished.
				if (runningWeather.Update())
				{
					runningWeather.Stop();
				}
				
				if (runningWeather.IsNeedToCanceling())
				{
					runningWeather.Canceling();
					runningWeather.Stop();
					
				}
				
				// Cleared so that the else branch can start another weather on a later step.
				if (!runningWeather.isRunning)
				{
					runningWeather = null;
				}

			} else
			{
				if (!isWeatherUpdated)
					return;
				
				// Array order sets priority: the earliest definition in the file whose condition
				// holds wins.
				for (int i = 0; i < loadedWeathers.Length; i++)
				{
					if (loadedWeathers[i].IsNeedToExecute())
					{
						loadedWeathers[i].Start();
						runningWeather = loadedWeathers[i];
						break;
					}
				}
			}
			
			
			timerUpdateWater+=Time.deltaTime;
			
			if(timerUpdateWater>1)
			{
				timerUpdateWater=0;
			}
			base.Update ();
		}
		
		/// <summary>
		/// Each running weather is canceled before it is stopped.
		/// </summary>
		public void StopAll()
		{
			for (int i = 0; i < loadedWeathers.Length; i++)
			{
				if (loadedWeathers[i].isRunning)
				{
					loadedWeathers[i].Canceling();
					loadedWeathers[i].Stop();
				}
			}
			runningWeather = null;
			
		}
		
		float timerUpdateWater=0;
		
		private int MegaConsole()
		{
			GUILayout.BeginVertical(GUILayout.Width(150));
			var defvalue = isWeatherUpdated;
			isWeatherUpdated = GUILayout.Toggle(isWeatherUpdated, "Enable weather");
			
			if (defvalue && !isWeatherUpdated)
			{
				StopAll();
			}
			
			if(GUILayout.Button("Stop all weather effects"))
			{
				StopAll();
			}
			
			foreach(var weather in loadedWeathers)
			{
				if(GUILayout.Button(weather.name))
				{
					// Stops everything first so that the chosen weather is the only one running.
					// It starts even when weather is disabled.
					StopAll();
					weather.Start();
				}
			}
			
			GUILayout.EndVertical();
			return 0;
		}

        internal string GetRunningWeatherName()
        {
            if(GetRunningWeather()!=null)
                return GetRunningWeather().name;

            return null;
        }
    }
}
