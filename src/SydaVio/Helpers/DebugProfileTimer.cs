/*
 * Holds a task name and a start time in milliseconds taken from TimeHelper; the static methods
 * share one lazily created instance, so StaticStart either creates it already started or restarts
 * it under the new name.
 */
using UnityEngine;

namespace SydaVio.Helpers
{
	public class DebugProfileTimer
	{
		string m_TaskName;
		long m_StartTime;
		static DebugProfileTimer _static;

		public DebugProfileTimer(string taskName, bool autoStart = false)
		{
			m_TaskName = taskName;
			if (autoStart) {
				Start();
			}
		}

		public void Start()
		{
			m_StartTime = TimeHelper.FullClockTimeMiliseconds();
		}

		public void Restart(string taskName)
		{
			m_TaskName = taskName;
			Start();
		}

		public void Result()
		{
		}

		public static void StaticStart(string taskName)
		{
			if (_static == null) {
				_static = new DebugProfileTimer(taskName, true);
			} else {
				_static.Restart(taskName);
			}
		}

		public static void StaticResult()
		{
			if (_static != null) {
				_static.Result();
			}
		}
	}
}
