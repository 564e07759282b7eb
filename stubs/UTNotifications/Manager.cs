// Stand-in for the UTNotifications local-notification plug-in: nothing is shown; the schedule is
// kept in Manager.Instance.Scheduled so tests and the host can read it.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class ScheduledNotification
    {
        public int id;
        public string title;
        public string text;
        public int triggerInSeconds;
        public DateTime fireTime;
        public IDictionary<string, string> userData;
        public string profile;
    }

    public class Manager
    {
        private static Manager s_instance;
        private bool m_enabled = true;

        public static Manager Instance
        {
            get { return s_instance ?? (s_instance = new Manager()); }
        }

        // Pending notifications, one per id, in scheduling order.
        public readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        /// <summary>
        /// The arguments are ignored and this always returns true, whereas the real plug-in sets up
        /// the platform's notification service here.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            return true;
        }

        public bool NotificationsEnabled()
        {
            return m_enabled;
        }

        // Disabling also drops what was scheduled, as the device would.
        public void SetNotificationsEnabled(bool enabled)
        {
            m_enabled = enabled;
            if (!enabled)
            {
                Scheduled.Clear();
            }
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id,
            IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            if (!m_enabled)
            {
                return;
            }
            CancelNotification(id);
            Scheduled.Add(new ScheduledNotification
            {
                id = id,
                title = title,
                text = text,
                triggerInSeconds = triggerInSeconds,
                fireTime = DateTime.UtcNow.AddSeconds(triggerInSeconds),
                userData = userData,
                profile = notificationProfile
            });
        }

        public void CancelNotification(int id)
        {
            Scheduled.RemoveAll(n => n.id == id);
        }

        public void CancelAllNotifications()
        {
            Scheduled.Clear();
        }
    }
}
