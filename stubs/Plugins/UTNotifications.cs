// Stands in for the UTNotifications plug-in (local and push notifications). Registration hands
// out a token made on this machine; scheduled notifications are kept in a list and printed;
// Receive lets the host or a test deliver notifications as the plug-in would.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public string title;
        public string text;
        public int id;
        public IDictionary<string, string> userData;
    }

    public class ScheduledNotification
    {
        public int triggerInSeconds;
        public string title;
        public string text;
        public int id;
        public DateTime dueUtc;
    }

    public class Manager
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
        public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

        public event OnSendRegistrationIdHandler OnSendRegistrationId;
        public event OnNotificationsReceivedHandler OnNotificationsReceived;

        public readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        private static Manager _instance;
        private readonly string _registrationId = Guid.NewGuid().ToString("N");

        public static Manager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Manager();
                }
                return _instance;
            }
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId)
        {
            Console.WriteLine("UTNotifications: initialized");
            if (OnSendRegistrationId != null)
            {
                OnSendRegistrationId("Local", _registrationId);
            }
            return true;
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
        {
            Scheduled.RemoveAll(n => n.id == id);
            Scheduled.Add(new ScheduledNotification { triggerInSeconds = triggerInSeconds, title = title, text = text, id = id, dueUtc = DateTime.UtcNow.AddSeconds(triggerInSeconds) });
            Console.WriteLine("UTNotifications: scheduled #" + id + " in " + triggerInSeconds + "s: " + title + ": " + text);
        }

        public void CancelAllNotifications()
        {
            Console.WriteLine("UTNotifications: cancelled " + Scheduled.Count + " notification(s)");
            Scheduled.Clear();
        }

        // Host/test hook: deliver notifications as if they had arrived on the device.
        public void Receive(IList<ReceivedNotification> notifications)
        {
            if (OnNotificationsReceived != null)
            {
                OnNotificationsReceived(notifications);
            }
        }
    }
}
