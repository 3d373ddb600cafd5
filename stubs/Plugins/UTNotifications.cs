// Stands in for the UTNotifications plug-in (local and push notifications). Registration hands out
// this device's token (from its device id); scheduled notifications are kept in a list and printed,
// and stay pending between runs of the same device (a file beside its PlayerPrefs file), as the
// phone keeps them; Receive lets the host or a test deliver notifications as the plug-in would.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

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
            Scheduled.Clear();
            if (File.Exists(StorePath()))
                Scheduled.AddRange(JsonConvert.DeserializeObject<List<ScheduledNotification>>(File.ReadAllText(StorePath())));
            Console.WriteLine("UTNotifications: initialized, " + Scheduled.Count + " pending");
            if (OnSendRegistrationId != null)
            {
                OnSendRegistrationId("Local", "device-" + SystemInfo.deviceUniqueIdentifier);
            }
            return true;
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
        {
            Scheduled.RemoveAll(n => n.id == id);
            Scheduled.Add(new ScheduledNotification { triggerInSeconds = triggerInSeconds, title = title, text = text, id = id, dueUtc = DateTime.UtcNow.AddSeconds(triggerInSeconds) });
            Save();
            Console.WriteLine("UTNotifications: scheduled #" + id + " in " + triggerInSeconds + "s: " + title + ": " + text);
        }

        public void CancelAllNotifications()
        {
            Console.WriteLine("UTNotifications: cancelled " + Scheduled.Count + " notification(s)");
            Scheduled.Clear();
            Save();
        }

        private static string StorePath()
        {
            return Path.ChangeExtension(EngineHost.PlayerPrefsPath, ".notifications.json");
        }

        private void Save()
        {
            File.WriteAllText(StorePath(), JsonConvert.SerializeObject(Scheduled));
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
