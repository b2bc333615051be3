/*
 * Counts how often a rule fired within a time window. Push stamps the clock in milliseconds, and
 * once m_Count stamps are held it clears them all and returns true. Update drops the oldest stamp
 * once it is older than m_Timeout.
 */
using System.Collections.Generic;
using SydaVio.Helpers;

namespace SydaVio.Achievements
{
    public class RuleTimer
    {
        public string name;

        private List<long> m_Timestamps = new List<long>();

        long m_Timeout = 0;
        int m_Count = 0;

        public RuleTimer(string name, long timeout, int count)
        {
            m_Timeout = timeout;
            m_Count = count;

            this.name = name;
        }

        public void Update()
        {
            if (m_Timestamps.Count > 0)
            {
                var currentTime = TimeHelper.FullClockTimeMiliseconds();
                // Only one stamp goes per call, so with the service's one-second tick a burst of
                // expired stamps drains one per second.
                if (currentTime > m_Timestamps[0] + m_Timeout)
                {
                    m_Timestamps.RemoveAt(0);
                }
            }
        }

        public int GetCount()
        {
            return m_Count;
        }

        public int GetSeconds()
        {
            return (int)(m_Timeout/1000);
        }

        public bool Push()
        {
            m_Timestamps.Add(TimeHelper.FullClockTimeMiliseconds());
            if (m_Timestamps.Count >= m_Count)
            {
                m_Timestamps.Clear();
                return true;
            }

            return false;
        }
    }
}
