/*
 * Holds the content, priority and display time of one notification. Each call to CheckTimeout
 * subtracts the frame time and reports expiry once the timeout, 2.5 seconds by default, has run
 * out. DropTimeout sets the timeout to zero. The getters are virtual so subclasses can supply
 * their own values.
 */
using UnityEngine;

namespace SydaVio.Main.Services
{
    public class NotificationCard
    {
        public enum ePriority
        {
            LOW,
            NORMAL,
            URGENT
        }

        protected string header;
        protected string icon;
        protected string description;

        protected string rareColor;

        /// <summary>
        /// Seconds left before CheckTimeout reports expiry.
        /// </summary>
        protected float timeout = 2.5f;

        protected ePriority priority = ePriority.NORMAL;

        public NotificationCard(string icon, string header, string description, string rareColor = null)
        {
            this.icon = icon;
            this.header = header;
            this.description = description;
            this.rareColor = rareColor;
        }

        public NotificationCard(string icon, string header, string description, ePriority priority, string rareColor = null)
        {
            this.icon = icon;
            this.header = header;
            this.description = description;
            this.priority = priority;
            this.rareColor = rareColor;
        }

        public virtual string GetHeader()
        {
            return header;
        }

        public virtual string GetRareColor()
        {
            return rareColor;
        }

        public virtual string GetIcon()
        {
            // A null or empty icon falls back to the default notification icon path.
            return string.IsNullOrEmpty(icon) ? "data/textures/icons/default_notification.png" : icon;
        }

        public virtual string GetDescription()
        {
            return description;
        }

        public virtual bool CheckTimeout()
        {
            timeout -= Time.deltaTime;
            // Expiry is strict: after DropTimeout, the next call expires only if that frame's
            // deltaTime is above zero.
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

        internal void DropTimeout() 
        {
            timeout = 0;
        }

        public virtual string GetSoundKey()
        {
            // The sound key is the priority's enum name, for example "URGENT".
            return priority.ToString();
        }

    }
}
