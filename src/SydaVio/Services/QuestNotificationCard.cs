/*
 * Holds the text, priority and remaining display time of one quest notification, and derives its
 * fade alpha from that time. QuestNotificationService calls CheckTimeout once per frame while the
 * card is shown, which counts the timeout down by the frame time. Subclasses can override OnUpdate
 * and GetAdditionalInfo to react while the card is visible.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using SydaVio.WorldGenerator;

namespace SydaVio.Services
{
    public class QuestNotificationCard
    {
        /// <summary>
        /// The numeric values order the priorities; the service compares them to place higher
        /// priorities earlier in its queue.
        /// </summary>
        public enum ePriority
        {
            LOW = 0,
            NORMAL = 1,
            URGENT = 2,
        }

        protected string header;
        protected string description;
        /// <summary>
        /// The default display time. GetAlpha's fade-in is written for this 3.5 s starting value.
        /// </summary>
        protected float timeout = 3.5f;
        protected ePriority priority = ePriority.NORMAL;

        public QuestNotificationCard(string header, string description)
        {
            this.header = header;
            this.description = description;
        }

        public QuestNotificationCard(string header, string description, ePriority priority)
        {
            this.header = header;
            this.description = description;
            this.priority = priority;
        }

        public virtual string GetHeader()
        {
            return header;
        }
        public virtual string GetDescription()
        {
            return description;
        }
        public virtual bool CheckTimeout()
        {
            timeout -= Time.deltaTime;
            return timeout < 0;
        }

        public virtual ePriority GetPriority()
        {
            return priority;
        }

        public virtual void OnUpdate()
        {
            
        }

        public virtual string GetAdditionalInfo()
        {
            return null;
        }

        /// <summary>
        /// A zero timeout makes the next CheckTimeout return true, so the card ends on the
        /// following update.
        /// </summary>
        internal void DropTimeout()
        {
            timeout = 0;
        }

        public virtual string GetSoundKey()
        {
            // The priority name, such as "URGENT", becomes part of the sound event name.
            return priority.ToString();
        }

        public virtual float GetAlpha()
        {
            // Starting from 3.5 s: at 3.25 s left, alpha is 0.5, and it reaches 1 at 3 s. Alpha
            // holds at 1 until 1 s remains, then equals the remaining time.
            if (timeout > 3)
            {
                return Mathf.Clamp01((3.5f - timeout) * 2);
            }
            else if (timeout < 1f)
            {
                return timeout;
            }
            else
                return 1f;
        }
    }
}
