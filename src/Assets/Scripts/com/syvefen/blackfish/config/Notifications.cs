/*
 * Wires the UTNotifications manager to the game: it registers for push registration and receipt,
 * initializes the manager, clears scheduled notifications and schedules two new local reminders.
 * Incoming push payloads are parsed as JSON and turned into flags on the ApplicationConfig
 * singleton. The registration id is also stored on that singleton as PushToken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

namespace Assets.Scripts.com.syvefen.blackfish.config
{
    class Notifications
    {
        public Notifications()
        {
                

            // Handlers are attached before Initialize so no callback raised during initialization
            // is missed.
            Manager.Instance.OnSendRegistrationId += OnSendRegistrationId;
            Manager.Instance.OnNotificationsReceived += OnNotificationsReceived;

            Manager.Instance.Initialize(true, 0);
            // Clearing before rescheduling means each construction replaces earlier reminders
            // instead of piling them up.
            Manager.Instance.CancelAllNotifications();

                
            ScheduleLocalNotifications();
        }

        private void ScheduleLocalNotifications()
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so nothing is scheduled unless
            // ApplicationConfig has already written the default of 1 or the player enabled it.
            if (PlayerPrefs.GetInt("notifications") == 1)
            {
                var list = new List<string>();
                list.Add("Let's sink some boats!");
                list.Add("Kraken has arrived, Admiral!");
                list.Add("New Daily Challenges ready, Admiral!");
                list.Add("Your friends are missing you");
                list.Add("Let's go on an adventure Admiral!");
                list.Add("Want to be the most badass boat?");
                list.Add("What floats your boat?");
                list.Add("Them ships just got REKT");


                // The two messages are picked independently, so both reminders may show the same
                // text.
                Manager.Instance.ScheduleNotification(259200, "Shiprekt", list[UnityEngine.Random.Range(0, list.Count)], 0);
                Manager.Instance.ScheduleNotification(604800, "Shiprekt", list[UnityEngine.Random.Range(0, list.Count)], 1);
            }
        }

        private void OnNotificationsReceived(IList<ReceivedNotification> receivedNotifications)
        {
            if (receivedNotifications.Count > 0)
            {
                foreach (var receivedNotification in receivedNotifications)
                {
                    if (receivedNotification.userData != null)
                    {
                        // The "custom" entry must hold a JSON object string; JObject.Parse throws
                        // on anything else.
                        var data = receivedNotification.userData["custom"];
                        var jsonData = JObject.Parse(data);

                        if (jsonData["m"] != null)
                        {
                            var stateValue = (int)jsonData["m"];

                            // Mode 1 prepares a guest join into a friend game from the inviter id
                            // "p", the server address "a" and the session id "s". Mode 2 only asks
                            // for the friends menu, and other values are ignored. Later
                            // notifications in the same batch overwrite earlier values.
                            if (stateValue == 1)
                            {
                                ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad = true;
                                ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = false;
                                ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = false;
                                ApplicationConfig.Singleton().IgnoreFriendInviteIfInviterNotOnline = true;
                                ApplicationConfig.Singleton().FriendGameInviterId = (string)jsonData["p"];
                                ApplicationConfig.Singleton().FriendGameServerAdress = (string)jsonData["a"];
                                ApplicationConfig.Singleton().FriendGameSessionId = (long)jsonData["s"];
                            }
                            else if (stateValue == 2)
                            {
                                ApplicationConfig.Singleton().autoOpenFriendsMenuAtMainMenuLoad = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The token is logged and kept only in memory on ApplicationConfig, so it is gone after a
        /// restart until the provider sends it again.
        /// </summary>
        private void OnSendRegistrationId(string providername, string registrationid)
        {
            Debug.Log("RegistrationId received: " + providername + ", " + registrationid);

            ApplicationConfig.Singleton().PushToken = registrationid;
        }
    }
}
