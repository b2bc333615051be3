/*
 * Local wall-clock time in milliseconds, or seconds, counted from a fixed reference DateTime and
 * following DateTime.Now.
 */
using System;

namespace SydaVio.Helpers
{
	public class TimeHelper
	{
		public static double FullClockTimeSeconds()
		{
			return FullClockTimeMiliseconds() / 1000d;
		}

		public static long FullClockTimeMiliseconds()
		{
            return (long)(DateTime.Now - new DateTime(2000, 1, 1)).TotalMilliseconds;
		}
	}
}
