/*
 * List of items that expire after a timeout in seconds. Two parallel lists hold each item and its
 * deadline in TimeHelper milliseconds, and Add and Remove keep them index-aligned. Update has to
 * be called regularly for expired items to be dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaVio.Helpers
{
	public class TimedList<T>
	{
		private List<T> items;
		private List<double> times;
		private float defaultTimeout;

		public TimedList(float defaultTimeout = 10)
		{
			this.defaultTimeout = defaultTimeout;
			items = new List<T>();
			times = new List<double>();
		}

		public bool IsExists(T item)
		{
			return items.IndexOf(item) > -1;
		}


		public void Add(T item, float timeout = -1)
		{
			// A negative timeout means the default; re-adding an existing item only moves its
			// deadline, e.g. timeout 2 sets now + 2000 ms.
			if (timeout < 0)
				timeout = defaultTimeout;

			int ind = items.IndexOf(item);
			if (ind < 0)
			{
				items.Add(item);
				times.Add(TimeHelper.FullClockTimeMiliseconds() + timeout * 1000);
			}
			else
			{
				times[ind] = TimeHelper.FullClockTimeMiliseconds() + timeout * 1000;
			}
		}

		public void Remove(T item)
		{
			int ind = items.IndexOf(item);
			if (ind > -1)
			{
				items.RemoveAt(ind);
				times.RemoveAt(ind);
			}
		}

		public void SetDefaultTimeout(float defaultTimeout)
		{
			this.defaultTimeout = defaultTimeout;
		}

		public bool IsEmpty()
		{
			return items.Count == 0;
		}

		public void Update()
		{
			// A negative default turns expiry off; each call removes at most the first expired
			// entry, then returns.
			if (defaultTimeout < 0)
				return;

			for (int i = 0; i < times.Count; i++)
			{
				if (TimeHelper.FullClockTimeMiliseconds() > times[i])
				{
					times.RemoveAt(i);
					if (i < items.Count)
						items.RemoveAt(i);
					return;
				}
			}
		}

		public List<T> GetData()
		{
			return items;
		}

		public T GetFirst()
		{
			if (items.Count <= 0)
				return default(T);

			return items[0];
		}
	}

}
