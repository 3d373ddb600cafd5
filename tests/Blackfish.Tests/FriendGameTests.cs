/*
 * Plays friend games between the client and a second player driven by hand. Line is a raw TCP
 * client for that player's social or game connection. TwoFriends registers two mutual friends and
 * logs the other one in on the social server. Join makes that player's game connection enter the
 * lobby named by an invite. The tests then drive the client's own controllers (choose game,
 * friends, lobby, chat) and wait on both the UI and the lines the other player receives. A final
 * test checks chat sanitising on a bare ChatController.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    // Friend games: hosting a lobby, invites, joining, chat, kick, the lobby's refusals, start.
    public class FriendGameTests
    {
        private const string Friends = "Canvas UI/Friends UI/Background/FriendsScrollRect/LayoutRect";
        /// <summary>
        /// Prefix of a lobby name plate; callers append the slot index, and the guest appears at
        /// plate 1.
        /// </summary>
        private const string Plates = "Canvas UI/FriendLobby UI/NamePlates/Plate ";
        private const string ChatInput = "Canvas UI/Chat UI/BackgroundSettings/ChatInput/Chat Inputfield";

        /// <summary>A line-based TCP client (the other player's social or game connection), reading on its own thread.</summary>
        private sealed class Line : IDisposable
        {
            private readonly TcpClient _tcp;
            /// <summary>
            /// Filled by the reader thread and drained by WaitFor on the main thread; both sides
            /// take its lock.
            /// </summary>
            private readonly List<string> _inbox = new List<string>();

            public Line(int port)
            {
                _tcp = new TcpClient(TestGame.Host, port);
                var reader = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
                // The reader thread ends quietly when the stream closes or fails, for example
                // after Dispose. It is a background thread, so it does not keep the process alive.
                new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null) lock (_inbox) _inbox.Add(line.Trim());
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Send(string line)
            {
                // Each message is sent as one line ending in \n.
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                _tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            /// <summary>Runs the game's frames until a line starting with the prefix (and holding the part) arrives; removes and returns it.</summary>
            public string WaitFor(string prefix, string part = "")
            {
                // Frames keep running while polling, so the client can answer. Non-matching lines
                // stay queued for later waits, and only the first match is removed, so identical
                // lines are consumed one per call. The test fails if nothing matches within a
                // timeout of 10.
                string found = null;
                Assert.True(TestGame.RunUntil(() =>
                {
                    lock (_inbox) found = _inbox.FirstOrDefault(l => l.StartsWith(prefix) && l.Contains(part));
                    if (found != null) lock (_inbox) _inbox.Remove(found);
                    return found != null;
                }, 10), "no line " + prefix);
                return found;
            }

            public void Dispose()
            {
                _tcp.Close();
            }
        }

        private static PlayerRecord Player(string name)
        {
            // Registration runs under the store's lock with a fresh device id, so every call
            // creates a separate account.
            lock (TestGame.Social.Store.Lock) return TestGame.Social.Store.Register(name, "device-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Two friends: the game's player (its PlayerPrefs file returned) and the other one, online on the social server.</summary>
        private static Line TwoFriends(out PlayerRecord me, out PlayerRecord other, out string prefs)
        {
            TestGame.StartServers();
            me = Player("Skipper");
            other = Player("Mate");
            // The friendship is written both ways straight into the store before the client logs
            // in, so the login already sees it.
            lock (TestGame.Social.Store.Lock)
            {
                me.Friends.Add(other.PlayerId);
                other.Friends.Add(me.PlayerId);
            }
            prefs = TestGame.LoginPrefs(me.PlayerId, me.Token);
            Line social = new Line(TestGame.Servers.SocialPort);
            // Logs the other player in with message 1 and waits for its reply, so that player is
            // online before the client boots.
            social.Send("{\"m\":1,\"p\":\"" + other.PlayerId + "\",\"a\":\"" + other.Token + "\",\"b\":23}");
            social.WaitFor("{\"m\":1,");
            return social;
        }

        /// <summary>The other player's game joining the lobby of that invite ([35] push) as a guest (type 4).</summary>
        private static Line Join(PlayerRecord guest, string invite)
        {
            Line game = new Line(TestGame.Servers.GamePort);
            // Waits for the server's [39] line, then sends message 5 with type 4 and g set to the
            // invite's s field, the lobby session id.
            game.WaitFor("[39]");
            game.Send("{\"m\":5,\"t\":4,\"p\":\"" + guest.PlayerId + "\",\"g\":" + (long)JObject.Parse(invite)["s"] + "}");
            return game;
        }

        private static T At<T>(string path)
        {
            return GameObject.Find(path).GetComponent<T>();
        }

        private static string LastChatLine(int back = 0)
        {
            Transform list = GameObject.Find("Canvas UI/Chat UI/BackgroundSettings/ChatScrollRect/ScrollObject").transform;
            // Counts back from the newest chat child. Each message adds a name line and then a
            // text line, so back = 1 is the sender's name.
            return list.GetChild(list.childCount - 1 - back).GetComponent<Text>().text;
        }

        private static void SendGameInvite()
        {
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowFriendsMenu();
            // Opens the friends menu and presses Send Game on the first friend entry, found by its
            // cloned name.
            At<Button>(Friends + "/FriendEntry(Clone)(Clone)/Send Game Button").onClick.Invoke();
        }

        [Fact]
        public void HostInvitesAFriendWhoJoinsChatsIsKickedRejoinsAndIsTakenIntoTheMatch()
        {
            using (Line social = TwoFriends(out PlayerRecord me, out PlayerRecord mate, out string prefs))
            {
                TestGame.BootToMenu(prefs);
                At<ChooseGameController>("Canvas UI/ChooseGameType UI").PressFriendGame();
                SendGameInvite(); // queued until the game server names the lobby
                string invite = social.WaitFor("{\"m\":35,");
                // The invite carries the lobby id the client holds in ApplicationConfig and names
                // the host as p.
                Assert.Equal(ApplicationConfig.Singleton().FriendGameSessionId, (long)JObject.Parse(invite)["s"]);
                Assert.Equal(me.PlayerId, (string)JObject.Parse(invite)["p"]);

                Line game = Join(mate, invite);
                Assert.True(TestGame.RunUntil(() => At<Text>(Plates + "1/Ship Name").text == "Mate"));
                // With a guest present, the host's Play button becomes interactable.
                Assert.True(At<CanvasGroup>("Canvas UI/FriendLobby UI/Play Button").interactable);
                Assert.Equal("HOSTING GAME", At<Text>("Canvas UI/FriendLobby UI/InfoBackground/Text").text);

                // Chat both ways; the sender's text loses what the code strips (commas, tags, quotes).
                game.Send("[35,\"Ahoy there\"]");
                Assert.True(TestGame.RunUntil(() => LastChatLine().Contains(">Ahoy there<")));
                Assert.Contains(">Mate<", LastChatLine(1));
                At<InputField>(ChatInput).text = "  Hi, <b>Mate</b>! \"Welcome\" aboard ";
                At<ChatController>("Canvas UI/Chat UI").SendChatMessage();
                // The guest receives [35,1,name,text] with the text stripped and trimmed, and the
                // input field is cleared after sending.
                Assert.Equal("[35,1,\"Skipper\",\"Hi bMateb! Welcome aboard\"]", game.WaitFor("[35,1,\"Skipper\""));
                Assert.Equal("", At<InputField>(ChatInput).text);
                game.Send("[35,\"Aye\"]");
                Assert.True(TestGame.RunUntil(() => LastChatLine().Contains(">Aye<")));

                // Kicking plate 1 sends [28] to the guest, hides the plate and writes a notice
                // into chat; the guest's line is then closed like a departing client.
                At<Button>(Plates + "1/KickButton").onClick.Invoke();
                game.WaitFor("[28]");
                Assert.True(TestGame.RunUntil(() => At<CanvasGroup>(Plates + "1").alpha == 0f));
                Assert.True(TestGame.RunUntil(() => LastChatLine().Contains("Mate was kicked from the game!")));
                game.Dispose();

                // A new invite to the same lobby; the host then starts the match for both.
                SendGameInvite();
                game = Join(mate, social.WaitFor("{\"m\":35,"));
                Assert.True(TestGame.RunUntil(() => At<CanvasGroup>(Plates + "1").alpha == 1f));
                // After the kick and join lines, Mate's next message is under Mate's name again.
                game.Send("[35,\"Back aboard\"]");
                Assert.True(TestGame.RunUntil(() => LastChatLine().Contains(">Back aboard<")));
                Assert.Contains(">Mate<", LastChatLine(1));
                // Starting the match sends [29] and [62] to the guest and loads scene 2 on the
                // client.
                At<FriendLobbyController>("Canvas UI/FriendLobby UI").StartFriendGame();
                game.WaitFor("[29]");
                game.WaitFor("[62]");
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2));

                // The friend leaves the match: its [35,3] finds no chat in this scene and is dropped.
                TestGame.Run(1);
                string output = TestGame.Output(() =>
                {
                    game.Dispose();
                    TestGame.Run(1.5);
                });
                Assert.Contains("[35,3,\"Mate\"]", output);
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void ASecondLobbyInvitesWithItsOwnSessionNotTheOneLeft()
        {
            using (Line social = TwoFriends(out PlayerRecord me, out PlayerRecord mate, out string prefs))
            {
                TestGame.BootToMenu(prefs);
                At<ChooseGameController>("Canvas UI/ChooseGameType UI").PressFriendGame();
                GameServerModule module = At<GameServerModule>("Shared Modules/Game Server Module");
                // The lobby's session id is only read once the friends panel reports the game
                // server connection up.
                Assert.True(TestGame.RunUntil(() => At<FriendsController>("Canvas UI/Friends UI").GameServerConnectionIsUp));
                long first = ApplicationConfig.Singleton().FriendGameSessionId;
                TestGame.Run(0.35); // past the menu's 300 ms click throttle
                // Leaves the first lobby. The next PressFriendGame opens a new one after another
                // throttle interval.
                At<FriendLobbyController>("Canvas UI/FriendLobby UI").ExitFriendGame();
                TestGame.Run(0.35);

                // Invited at once, before the new lobby's id is known: the invite waits for it.
                At<ChooseGameController>("Canvas UI/ChooseGameType UI").PressFriendGame();
                SendGameInvite();
                long second = (long)JObject.Parse(social.WaitFor("{\"m\":35,"))["s"];
                // The invite uses the new lobby's id, which is also the id now held in
                // ApplicationConfig, and the game server module stays connected.
                Assert.NotEqual(first, second);
                Assert.Equal(ApplicationConfig.Singleton().FriendGameSessionId, second);
                Assert.True(module.IsConnected());
            }
        }

        [Theory]
        [InlineData("kick", "YOU WERE KICKED FROM THIS GAME")]
        [InlineData("host left", "PARTY HOST LEFT THE GAME")]
        [InlineData("full", "PARTY IS FULL, MAX 4 PLAYERS PER PARTY")]
        [InlineData("started", "THE PARTY HAS ALREADY STARTED THE GAME")]
        public void AGuestJoinsByTheInviteDropdownAndIsSentBackToTheMenuWithTheReason(string outcome, string message)
        {
            // Roles are reversed here: the client's player is the guest, and the other account
            // hosts a lobby on its own game connection with type 3.
            using (Line social = TwoFriends(out PlayerRecord me, out PlayerRecord host, out string prefs))
            using (Line lobby = new Line(TestGame.Servers.GamePort))
            {
                lobby.WaitFor("[39]");
                lobby.Send("{\"m\":5,\"t\":3,\"p\":\"" + host.PlayerId + "\"}");
                // The session id is read from a line such as "[27,123]": the brackets are trimmed,
                // the text is split on commas and field 1 is taken.
                long session = long.Parse(lobby.WaitFor("[27,").Trim('[', ']').Split(',')[1]);
                var others = new List<Line>();
                // For "full", three extra players join so the lobby holds four, and each join
                // waits for the host's [35,2, notice.
                for (int i = 0; outcome == "full" && i < 3; i++)
                {
                    others.Add(Join(Player("Extra" + i), "{\"s\":" + session + "}"));
                    lobby.WaitFor("[35,2,");
                }
                // For "started", the host starts the match before the guest arrives.
                if (outcome == "started") lobby.Send("[29]");

                TestGame.BootToMenu(prefs);
                // Message 11 to the guest carries the host player f, the server address a and the
                // session s, and the client shows it as an invite dropdown.
                social.Send("{\"m\":11,\"f\":\"" + me.PlayerId + "\",\"a\":\"" + TestGame.Host + "\",\"s\":" + session + "}");
                Text dropdown = null;
                Assert.True(TestGame.RunUntil(() => (dropdown = GameObject.Find("Canvas UI").GetComponentsInChildren<Text>()
                    .FirstOrDefault(t => t.text == "Game invite from: Mate")) != null));
                // The lobby opens on one game server connection.
                string output = TestGame.Output(() =>
                {
                    dropdown.transform.parent.GetComponent<Button>().onClick.Invoke();
                    TestGame.Run(1);
                });
                // Pressing the invite opens exactly one game server connection, counted by its log
                // line.
                Assert.Single(Regex.Matches(output, "Game Server TCP connected"));

                // Only in these two outcomes is the guest actually let in, sees the host on plate
                // 1 and gets no Play button. The host then either kicks the guest, using the
                // second field of the [3, line that names it, or drops the connection.
                if (outcome == "kick" || outcome == "host left")
                {
                    Assert.True(TestGame.RunUntil(() => At<Text>(Plates + "1/Ship Name").text == "Mate"));
                    Assert.Equal("WAITING FOR HOST TO START", At<Text>("Canvas UI/FriendLobby UI/InfoBackground/Text").text);
                    Assert.Equal(0f, At<CanvasGroup>("Canvas UI/FriendLobby UI/Play Button").alpha);
                    string created = lobby.WaitFor("[3,", me.PlayerId);
                    if (outcome == "kick") lobby.Send("[28," + created.Split(',')[1] + "]");
                    else lobby.Dispose();
                }
                // Every outcome ends with the reason on screen, the main menu visible, the lobby
                // left and the game server disconnected.
                Assert.True(TestGame.RunUntil(() => GameObject.Find("Canvas UI").GetComponentsInChildren<Text>().Any(t => t.text == message)));
                Assert.Equal(1f, GameObject.FindGameObjectWithTag("MainMenuUI").GetComponent<CanvasGroup>().alpha);
                Assert.False(At<FriendLobbyController>("Canvas UI/FriendLobby UI").isInFriendLobby());
                Assert.True(TestGame.RunUntil(() => !At<GameServerModule>("Shared Modules/Game Server Module").IsConnected()));
                foreach (Line other in others) other.Dispose();
            }
        }

        [Fact]
        public void ChatTextKeepsOnlyWordsSpacesAndTheAllowedMarks()
        {
            // ChatController is added to a new GameObject, so no scene is needed for this check.
            ChatController chat = new GameObject("chat").AddComponent<ChatController>();
            // Worked example: commas, angle brackets, % and single quotes are dropped; ! ? $ # & (
            // ) : ; . are kept; leading and trailing spaces and the newline are trimmed.
            Assert.Equal("Hi bMateb! 100 ok? $5 #1 & (x): y;.", chat.SanitizeChatMessage("  Hi, <b>Mate</b>! 100% 'ok'? $5 #1 & (x): y;. \n"));
            // A message made only of stripped characters becomes an empty string.
            Assert.Equal("", chat.SanitizeChatMessage(" ,<>\"[]{} "));
        }
    }
}
