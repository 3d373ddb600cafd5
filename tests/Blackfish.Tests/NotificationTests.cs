/*
 * Boots a returning device against the in-process test servers and checks the reminder schedule,
 * the push token, the handling of a received push and the back key. Each test registers an account
 * in the social server's store and boots with that account's prefs. It then reads the notification
 * manager's schedule, the server's account record, the console output captured during boot, or the
 * alphas of the UI panels. Server-side records are only touched under the store's lock. The
 * friend-game test plays the inviter's side itself over a raw TCP connection, so that lobby must
 * exist before the device boots and the push is delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Servers;
using UnityEngine;
using UTNotifications;
using Xunit;

namespace Blackfish.Tests
{
    // Local reminders, the push token, a received push notification, analytics and the back key.
    public class NotificationTests
    {
        /// <summary>A device whose PlayerPrefs already hold an account the server knows: it starts straight into the menu.</summary>
        private static PlayerRecord Returning(out string prefs)
        {
            // The servers are started first so that the social server's store exists to register
            // into.
            TestGame.StartServers();
            PlayerRecord p;
            // A new GUID in the device id keeps this account distinct from every other account in
            // the shared store.
            lock (TestGame.Social.Store.Lock) p = TestGame.Social.Store.Register("Notified", "device-" + Guid.NewGuid().ToString("N"));
            // prefs is the saved PlayerPrefs content that TestGame.Boot takes; it holds this
            // account's id and token.
            prefs = TestGame.LoginPrefs(p.PlayerId, p.Token);
            return p;
        }

        private static CanvasGroup Panel(string tagOrPath)
        {
            // A name with a slash is found by hierarchy path and anything else by tag; a panel
            // that cannot be found ends the test with an exception rather than a failed assertion.
            GameObject go = tagOrPath.Contains("/") ? GameObject.Find(tagOrPath) : GameObject.FindGameObjectWithTag(tagOrPath);
            return go.GetComponent<CanvasGroup>();
        }

        [Fact]
        public void StartSchedulesTheRemindersAndTurningThemOffCancelsThemAtTheNextStart()
        {
            PlayerRecord me = Returning(out string prefs);
            TestGame.Boot(prefs);
            // Sorted by id so the following asserts compare in order: reminder 0 is due after
            // 259200 s (3 days) and reminder 1 after 604800 s (7 days).
            List<ScheduledNotification> reminders = Manager.Instance.Scheduled.OrderBy(n => n.id).ToList();
            Assert.Equal(new[] { 0, 1 }, reminders.Select(n => n.id));
            Assert.Equal(new[] { 259200, 604800 }, reminders.Select(n => n.triggerInSeconds));
            Assert.All(reminders, n => Assert.Equal("Shiprekt", n.title));
            Assert.All(reminders, n => Assert.False(string.IsNullOrEmpty(n.text)));

            // Waits for the menu scene, level 1, and a finished sync, so the notification switch
            // acts on loaded account data.
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1 && SocialServerInterface.Singleton().IsSyncedWithServer()));
            TestGame.Run(0.6);
            // Switching off is stored locally as 0 under "notifications" and reaches the server,
            // which is given 5 s to clear all three push flags.
            GameObject.Find("Canvas UI/Settings UI").GetComponent<SettingsController>().OnNotificationButtonClick();
            Assert.Equal(0, PlayerPrefs.GetInt("notifications"));
            Assert.True(TestGame.RunUntil(() => me.PushA == 0 && me.PushB == 0 && me.PushC == 0, 5));

            // The reminders stay pending on the device until the next start drops them.
            Assert.Equal(2, Manager.Instance.Scheduled.Count);
            // A second Boot with the same prefs is a fresh start of the same device, and the off
            // setting read at that start empties the schedule.
            TestGame.Boot(prefs);
            Assert.Empty(Manager.Instance.Scheduled);
        }

        [Fact]
        public void TheAuthenticationCarriesThePushTokenAndStartReportsTheBuild()
        {
            PlayerRecord me = Returning(out string prefs);
            // Output captures what the game writes while booting and syncing, which is where the
            // analytics and crash-reporting lines appear.
            string output = TestGame.Output(() =>
            {
                TestGame.Boot(prefs);
                Assert.True(TestGame.RunUntil(() => SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().IsSyncedWithServer()));
            });
            // The token the client holds must be the one the server stored from the
            // authentication.
            Assert.False(string.IsNullOrEmpty(ApplicationConfig.Singleton().PushToken));
            Assert.Equal(ApplicationConfig.Singleton().PushToken, me.PushToken);
            // Both lines must carry build 23.
            Assert.Contains("Analytics: MinBuild {version=23}", output);
            Assert.Contains("CrashReporting: Init YOUR_CRASH_REPORTING_APP_ID version Build:23 user User", output);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AFriendGameNotificationOpensTheLobbyAsGuestOnlyWhileTheInviterIsOnline(bool inviterOnline)
        {
            PlayerRecord me = Returning(out string prefs);
            PlayerRecord inviter;
            lock (TestGame.Social.Store.Lock)
            {
                inviter = TestGame.Social.Store.Register("Inviter", "device-" + Guid.NewGuid().ToString("N"));
                // In this test, state 1 marks the inviter as online and state 3 as offline.
                inviter.State = inviterOnline ? 1 : 3;
                // The friendship is added on both records so each side lists the other.
                inviter.Friends.Add(me.PlayerId);
                me.Friends.Add(inviter.PlayerId);
            }
            // The inviter's own game hosts a friend lobby on the game server (handshake type 3, answer [27,session]).
            using var lobbyHost = new TcpClient(TestGame.Host, TestGame.Servers.GamePort) { ReceiveTimeout = 10000 };
            var reader = new StreamReader(lobbyHost.GetStream());
            var writer = new StreamWriter(lobbyHost.GetStream()) { AutoFlush = true };
            // Handshake with m 5 and t 3 as the inviter; any lines before the [27,...] answer are
            // skipped by the loop below.
            writer.WriteLine("{\"m\":5,\"t\":3,\"p\":\"" + inviter.PlayerId + "\"}");
            string line;
            // Each ReadLine blocks for at most the 10 s ReceiveTimeout.
            while (!(line = reader.ReadLine()).StartsWith("[27,")) { }
            // For "[27,4711]", trimming the brackets and splitting on the comma gives the session
            // 4711.
            long session = long.Parse(line.Trim('[', ']').Split(',')[1]);

            TestGame.Boot(prefs);
            // The push payload sits under the "custom" key: m 1, the inviter's id in p, the game
            // server's address in a and the lobby session in s.
            var custom = "{\"m\":1,\"p\":\"" + inviter.PlayerId + "\",\"a\":\"" + TestGame.Host + "\",\"s\":" + session + "}";
            // The push is handed to the manager as received, after Boot, as the platform would
            // deliver it to a running app.
            Manager.Instance.Receive(new[] { new ReceivedNotification { userData = new Dictionary<string, string> { { "custom", custom } } } });

            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1));
            // 1.5 s lets whichever panel was chosen finish fading in before the alphas are read.
            TestGame.Run(1.5);
            // With the inviter offline the menu stays up and no game server connection is made.
            Assert.Equal(inviterOnline ? 1f : 0f, Panel("Canvas UI/FriendLobby UI").alpha);
            Assert.Equal(inviterOnline ? 0f : 1f, Panel("MainMenuUI").alpha);
            Assert.Equal(inviterOnline, GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>().IsConnected());
            if (inviterOnline)
            {
                // The host is told a player joined: [35,2,name].
                while (!(line = reader.ReadLine()).StartsWith("[35,2,")) { }
                // The name of the joining player is the name of the returning account.
                Assert.Equal("[35,2,\"Notified\"]", line);
            }
        }

        [Fact]
        public void BackClosesTheOpenPanelIgnoresARepeatWithin300MsThenQuitsFromTheMenu()
        {
            // Only the prefs are needed; the account record itself is not checked.
            Returning(out string prefs);
            TestGame.Boot(prefs);
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1));
            TestGame.Run(0.6);
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().PressChooseGameType();
            Assert.Equal(1f, Panel("Canvas UI/ChooseGameType UI").alpha);
            TestGame.Run(0.35); // ShowMainMenu, which back calls, has the 300 ms click throttle too

            // The first back closes ChooseGameType and shows the menu again.
            EngineHost.Back();
            EngineHost.Frame();
            Assert.Equal(0f, Panel("Canvas UI/ChooseGameType UI").alpha);
            Assert.Equal(1f, Panel("MainMenuUI").alpha);
            // A second back within 300 ms is ignored, so no quit is requested.
            EngineHost.Back();
            EngineHost.Frame();
            Assert.False(EngineHost.QuitRequested);

            // Once 0.35 s has passed the throttle has expired, and back on the bare menu asks the
            // app to quit.
            TestGame.Run(0.35);
            EngineHost.Back();
            EngineHost.Frame();
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
