/*
 * XML-serialized description of one achievement counter. It names an event counter and a target
 * count, and measures progress as the AchievementService count for that event minus a baseline
 * taken by InitCounter. For timer events, the target is the timer's configured count instead of
 * the count attribute.
 */
using System;
using System.Xml.Serialization;
using SydaVio.Core;
using SydaVio.Achievements;

namespace SydaVio.Main.Achievements
{
    [Serializable]
    [XmlType("counter")]
    public class SteamAchievementCounter
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute("event")]
        public string ev;
        [XmlAttribute]
        public int count;
        /// <summary>
        /// Baseline subtracted from the service count; InitCounter sets it to 0 when countFromZero
        /// is true, so progress made before counts too.
        /// </summary>
        [XmlAttribute]
        public int startCount = 0;
        [XmlAttribute]
        public bool isCompleted = false;
        [XmlAttribute]
        public bool countFromZero = false;


        public SteamAchievementCounter() : base() { }
        public SteamAchievementCounter(string name) : this()
        {
            this.name = name;
        }

        public int GetCount()
        {
            var service = GameController.Service<AchievementService>();
            if (service != null)
            {
                if (service.IsTimer(ev))
                {
                    return service.GetTimerCount(ev);
                }
            }
            return count;
        }

        public int GetTimerSeconds()
        {
            var service = GameController.Service<AchievementService>();
            if (service != null)
            {
                if (service.IsTimer(ev))
                {
                    return service.GetTimerSeconds(ev);
                }
            }
            return 0;
        }

        internal void InitCounter()
        {
            if (countFromZero)
            {
                startCount = 0;
            }
            else
            {
                startCount = GameController.Service<AchievementService>().GetCount(ev);
            }
        }

        /// <summary>
        /// Example: service count 12 with startCount 5 gives 7. If the service count drops below
        /// the baseline, as when a reset zeroes it, the baseline moves to the new value and 0 is
        /// returned.
        /// </summary>
        internal int GetCompletedCount()
        {
            int val = GameController.Service<AchievementService>().GetCount(ev) - startCount;

            if (val < 0)
            {
                startCount = GameController.Service<AchievementService>().GetCount(ev);
                return 0;
            } 
            else
                return val;
        }

        /// <summary>
        /// Completed once progress reaches count, so 7 of 7 is complete.
        /// </summary>
        internal bool IsCounterCompleted()
        {
            return GetCompletedCount() >= count;
        }
    }
}
