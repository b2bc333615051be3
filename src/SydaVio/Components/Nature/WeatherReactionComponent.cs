/*
 * Runs configured actions when the running weather changes. For each name in "weatherName", the
 * config gives "<name>_actions", a comma list of "method" or "method:argument", and "<name>_time".
 * Each update compares the running weather with the one last handled. On a change to a listed
 * weather, each action is either scheduled on the TimeManagerComponent after the given time or
 * sent right away through SendMessage.
 */
using System;
using System.Text;

using UnityEngine;

using SydaVio.Services;

using SydaVio;
using SydaVio.Core;

namespace SydaVio.Components.Nature
{
	public class WeatherReactionComponent : BaseComponent
	{
		WeatherService service;
		float minHeight, maxHeight;

		/// <summary>
		/// Name of the weather last handled; cleared while no weather runs, so the same weather
		/// fires again after a break.
		/// </summary>
		public string oldWeather;

		private string[] weaterNames;
		private string[] actionsNames;
		private float[] actionsTimers;
		private TimeManagerComponent timer;

		public override void Awake()
		{
			base.Awake();

			service = GameController.instance.serviceManager.GetService<WeatherService>();
			timer = GetComponent<TimeManagerComponent>();
		}

		public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.OnLoad(storage);

			minHeight = Entity.config.GetFloat("minHeight", float.MinValue);
			maxHeight = Entity.config.GetFloat("maxHeight", float.MaxValue);

			weaterNames = Entity.config.GetStringArray("weatherName");
			actionsNames = new string[weaterNames.Length];
			actionsTimers = new float[weaterNames.Length];
			for (int i = 0; i < weaterNames.Length; i++)
			{
				actionsNames[i] = Entity.config.GetString(weaterNames[i] + "_actions", "");
				actionsTimers[i] = Entity.config.GetFloat(weaterNames[i] + "_time", 0);
			}

			CheckPositionChanger();
			CheckStateFromWeather();
		}

		public override void OnUpdate()
		{
			CheckPositionChanger();
			CheckStateFromWeather();
		}

		private void CheckStateFromWeather()
		{
			// Without a TimeManagerComponent nothing runs, not even actions with no delay.
			if (timer != null)
			{
				var runningWeather = service.GetRunningWeather();

				if (runningWeather != null)
				{
					if (oldWeather != runningWeather.name)
					{
						for (int i = 0; i < weaterNames.Length; i++)
						{
							if (weaterNames[i] == runningWeather.name)
							{
								// An empty action string splits into a single empty name, and with
								// a delay of 0 that name is still passed to SendMessage.
								string[] acts = actionsNames[i].Split(',');
								for (int j = 0; j < acts.Length; j++)
								{
									string[] preTempActs = acts[j].Split(':');
									// A delay above 0 schedules through the timer in group
									// "default"; otherwise the call is sent at once, with
									// "Open:gate" becoming SendMessage("Open") with a result named
									// "gate".
									if (actionsTimers[i] > 0)
									{
										if (preTempActs.Length == 1)
											timer.Add(preTempActs[0], actionsTimers[i], "", "default");
										if (preTempActs.Length > 1)
											timer.Add(preTempActs[0], actionsTimers[i], preTempActs[1], "default");
									}
									else
									{
										TimerResult tR = new TimerResult("", 0);
										if (preTempActs.Length > 1)
										{
											tR.name = preTempActs[1];
										}
										SendMessage(preTempActs[0], tR, SendMessageOptions.DontRequireReceiver);
									}
								}
							}
						}

						// Recorded even when the weather is not in the list, so each change is
						// handled only once.
						oldWeather = runningWeather.name;
					}
				}
				else
				{
					oldWeather = "";
				}
			}
		}

		private void CheckPositionChanger()
		{

		}
	}
}
