/*
 * Covers the friends panel and the client's friend data. Peer registers a second account over HTTP
 * on the post port and talks to the social server as raw JSON lines, while the client is booted
 * into the main menu with the first account. The tests search for, request, accept and remove
 * friends, list a pending game invite again after the menu scene reloads, and check that two
 * requests queued in one frame arrive in order. The last test feeds SocialServerData directly to
 * show that online states received before a friend exists are kept and applied later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class FriendsTests
    {
        private const string FriendsLayout = "Canvas UI/Friends UI/Background/FriendsScrollRect/LayoutRect";

        /// <summary>The second player: a plain client of the social server stand-in.</summary>
        private sealed class Peer : IDisposable
        {
            /// <summary>
            /// Filled from the registration reply's p, a, u and t fields.
            /// </summary>
            public string Id, Token, Name;
            public int Code;
            private TcpClient _client;
            /// <summary>
            /// Parsed messages, filled by the reader thread and drained by Take, always under this
            /// list's lock.
            /// </summary>
            private readonly List<JObject> _inbox = new List<JObject>();

            public static Peer Register()
            {
                // "Fr" plus 10 hex characters makes a name unique enough for a search to match
                // exactly this player.
                string name = "Fr" + Guid.NewGuid().ToString("N").Substring(0, 10);
                string request = "{\"m\":1,\"u\":\"" + name + "\",\"d\":\"" + Guid.NewGuid().ToString("N") + "\"}";
                using (HttpClient http = new HttpClient())
                {
                    string url = "http://" + TestGame.Host + ":" + TestGame.Servers.PostPort + "/";
                    // Blocks on .Result for the HTTP reply; this only works because the test runs
                    // on a thread with no synchronization context.
                    JObject reply = JObject.Parse(http.PostAsync(url, new StringContent(request)).Result.Content.ReadAsStringAsync().Result);
                    return new Peer { Id = (string)reply["p"], Token = (string)reply["a"], Name = (string)reply["u"], Code = (int)reply["t"] };
                }
            }

            /// <summary>
            /// Starts the reader before logging in, then consumes the login reply (message 1) so
            /// later waits see only new messages.
            /// </summary>
            public void Connect()
            {
                _client = new TcpClient(TestGame.Host, TestGame.Servers.SocialPort);
                StreamReader reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
                new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            lock (_inbox) _inbox.Add(JObject.Parse(line));
                    }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
                Send(new JObject { ["m"] = 1, ["p"] = Id, ["a"] = Token, ["b"] = 23 });
                Assert.True(TestGame.RunUntil(() => Take(1) != null, 5));
            }

            public void Send(JObject message)
            {
                // Compact JSON on a single line plus \n, so each message is read back as one line.
                byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None) + "\n");
                _client.GetStream().Write(bytes, 0, bytes.Length);
            }

            /// <summary>Removes and returns the first received message with id m, or null.</summary>
            public JObject Take(int m)
            {
                lock (_inbox)
                {
                    // Casting to int? means a message without an m field is simply not matched;
                    // only the first match is removed.
                    JObject found = _inbox.Find(o => (int?)o["m"] == m);
                    if (found != null) _inbox.Remove(found);
                    return found;
                }
            }

            public JObject WaitFor(int m)
            {
                JObject found = null;
                // Uses RunUntil so the client keeps running frames while the peer waits.
                Assert.True(TestGame.RunUntil(() => (found = Take(m)) != null, 10), "no message " + m);
                return found;
            }

            public void Dispose()
            {
                // The null check is needed because a peer that never called Connect has no client,
                // like peer a, which only logs in through the client.
                if (_client != null) _client.Close();
            }
        }

        /// <summary>Boots the game as a returning player with that account, into the main menu with the friends panel open.</summary>
        private static FriendsController BootIntoFriendsPanel(Peer account)
        {
            // Logs in as a returning player through LoginPrefs, then allows 0.2 for the panel to
            // build after opening it.
            TestGame.BootToMenu(TestGame.LoginPrefs(account.Id, account.Token));
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowFriendsMenu();
            TestGame.Run(0.2);
            return GameObject.Find("Canvas UI/Friends UI").GetComponent<FriendsController>();
        }

        private static Transform Entry(string layout, string prefab)
        {
            // Matches by name prefix so instantiated "(Clone)" entries are found; returns the
            // first match, or null when there is none.
            foreach (Transform child in GameObject.Find(layout).transform)
                if (child.name.StartsWith(prefab)) return child;
            return null;
        }

        private static string Icon()
        {
            Transform entry = Entry(FriendsLayout, "FriendEntry");
            // Returns the online icon sprite name of the first friend entry, or null when there is
            // no entry or no sprite.
            Sprite icon = entry != null ? entry.Find("OnlineIcon").GetComponent<Image>().sprite : null;
            return icon != null ? icon.name : null;
        }

        [Fact]
        public void PlayerFindsAnotherByNameBefriendsAndRemovesThem()
        {
            TestGame.StartServers();
            using (Peer a = Peer.Register())
            using (Peer b = Peer.Register())
            {
                b.Connect();
                FriendsController friends = BootIntoFriendsPanel(a);
                Text info = GameObject.Find("Canvas UI/Friends UI/InfoText").GetComponent<Text>();
                string searchLayout = "Canvas UI/Friends UI/Background/SearchScrollRect/LayoutRect";

                friends.ShowSearchList();
                friends.OnSearchInputEnd("Nobody" + b.Name);
                friends.OnSearchButtonPressed();
                // A name no player has shows NO PLAYER FOUND and leaves the search list empty.
                Assert.True(TestGame.RunUntil(() => info.text == "NO PLAYER FOUND"));
                Assert.Null(Entry(searchLayout, "FriendSearchResultEntry"));

                // The lowercased name still finds b, and the result shows name#code.
                friends.OnSearchInputEnd(b.Name.ToLowerInvariant());
                friends.OnSearchButtonPressed();
                Assert.True(TestGame.RunUntil(() => Entry(searchLayout, "FriendSearchResultEntry") != null));
                Transform found = Entry(searchLayout, "FriendSearchResultEntry");
                Assert.Equal(b.Name + "#" + b.Code, found.Find("Player Name Text").GetComponent<Text>().text);
                found.Find("Send Request Button").GetComponent<Button>().onClick.Invoke();

                // b receives 32 with a's id under f.p. b's reply 17 naming a then makes b appear
                // in a's friend list as online.
                Assert.Equal(a.Id, (string)b.WaitFor(32)["f"]["p"]);
                b.Send(new JObject { ["m"] = 17, ["p"] = a.Id });
                friends.ShowFriendsList();
                Assert.True(TestGame.RunUntil(() => Icon() == "icn_friend_status_online"));
                Assert.Equal(b.Name, Entry(FriendsLayout, "FriendEntry").Find("Player Name Text").GetComponent<Text>().text);
                Assert.Equal(1, SocialServerInterface.Singleton().Data().NumberOfFriendsOnline());

                // In delete mode, the entry's Send Game button removes the friend: b receives 34
                // with a's id, and a's friend list and panel empty.
                friends.SetFriendDeleteModeOn();
                Entry(FriendsLayout, "FriendEntry").Find("Send Game Button").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(a.Id, (string)b.WaitFor(34)["p"]);
                Assert.Empty(SocialServerInterface.Singleton().Data().GetFriends());
                Assert.Null(Entry(FriendsLayout, "FriendEntry"));
            }
        }

        [Fact]
        public void RequestSentBeforeTheProfileIsListedAndAcceptedFromThePanel()
        {
            TestGame.StartServers();
            using (Peer a = Peer.Register())
            using (Peer b = Peer.Register())
            {
                b.Connect();
                // b sends 22 to a before a ever logs in, and the server answers r 0; a's panel
                // then lists the request at boot.
                b.Send(new JObject { ["m"] = 22, ["p"] = a.Id, ["s"] = true });
                Assert.Equal(0, (int)b.WaitFor(22)["r"]);

                BootIntoFriendsPanel(a);
                Transform request = Entry(FriendsLayout, "FriendListRequestEntry");
                Assert.Equal(b.Name, request.Find("Player Name Text").GetComponent<Text>().text);
                request.Find("Confirm Button").GetComponent<Button>().onClick.Invoke();

                // Confirming sends 33 to b, lists b online and empties the request list; b
                // disconnecting turns the icon offline.
                Assert.Equal(a.Id, (string)b.WaitFor(33)["f"]["p"]);
                Assert.True(TestGame.RunUntil(() => Icon() == "icn_friend_status_online"));
                Assert.Empty(SocialServerInterface.Singleton().Data().GetFriendRequests());
                b.Dispose();
                Assert.True(TestGame.RunUntil(() => Icon() == "icn_friend_status_offline"));
            }
        }

        [Fact]
        public void APendingGameInviteIsListedAgainWhenTheMenuIsBuiltAgain()
        {
            TestGame.StartServers();
            using (Peer a = Peer.Register())
            using (Peer b = Peer.Register())
            {
                MakeFriends(a, b);
                b.Connect();
                BootIntoFriendsPanel(a);
                // Sends a game invite to a with an arbitrary session 7, which the open panel
                // lists.
                b.Send(new JObject { ["m"] = 11, ["f"] = a.Id, ["a"] = TestGame.Host, ["s"] = 7 });
                Assert.True(TestGame.RunUntil(() => Entry(FriendsLayout, "GameInviteEntry") != null));

                // Back in the menu (as after a match): the new panel is built from the same data.
                Application.LoadLevel(1);
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1 && GameObject.Find(FriendsLayout).transform.childCount > 0, 5));
                Assert.Single(SocialServerInterface.Singleton().Data().GetGameInvites());
                Assert.True(TestGame.RunUntil(() => Entry(FriendsLayout, "GameInviteEntry") != null, 2));
            }
        }

        [Fact]
        public void RequestsQueuedTogetherGoOutInTheOrderMade()
        {
            TestGame.StartServers();
            using (Peer a = Peer.Register())
            using (Peer b = Peer.Register())
            {
                Servers.Store store = TestGame.Social.Store;
                MakeFriends(a, b);
                TestGame.BootToMenu(TestGame.LoginPrefs(a.Id, a.Token));

                // Removed, then asked again in the same frame: the new request stands.
                SocialServerInterface.Singleton().SendRemoveFriendMessage(b.Id);
                SocialServerInterface.Singleton().SendFriendRequestMessage(b.Id, true);
                // Passes only once the server store lists a among b's friend requests.
                Assert.True(TestGame.RunUntil(() => TestGame.Locked(() => store.Find(b.Id).Requests.Contains(a.Id)), 5));
            }
        }

        private static void MakeFriends(Peer a, Peer b)
        {
            Servers.Store store = TestGame.Social.Store;
            // Both directions of the friendship are written into the store under its lock.
            lock (store.Lock) { store.Find(a.Id).Friends.Add(b.Id); store.Find(b.Id).Friends.Add(a.Id); }
        }

        private static T Read<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        [Fact]
        public void OnlineStatesThatArriveEarlyAreKeptUntilTheFriendExists()
        {
            SocialServerData data = new SocialServerData();
            List<string> changes = new List<string>();
            // Records each event as friendId:newState, so the order of events can be compared.
            data.OnFriendChangeOnlineState += (f, before, after) => changes.Add(f.PlayerId + ":" + after);

            // 44 before the profile: only stored, then applied to the friends the profile brings.
            data.OnReceiveGetOnlineFriends(Read<GetOnlineFriends>("{\"m\":44,\"f\":[{\"p\":\"x\",\"s\":2},{\"p\":\"y\",\"s\":1}]}"));
            data.OnAuthentication(Read<AuthenticationResponse>("{\"m\":1,\"f\":[{\"p\":\"x\",\"n\":\"X\"}],\"q\":[],\"g\":[]}"));
            // s 2 maps to Playing for x. y never becomes a friend, so only x's change is reported
            // and one friend is online.
            Assert.Equal(PlayerState.Playing, data.GetFriendDataWithId("x").OnlineState);
            Assert.Equal(new[] { "x:Playing" }, changes);
            Assert.Equal(1, data.NumberOfFriendsOnline());

            // 45 of a player who is no friend: kept, and given to them when they become one.
            data.OnReceiveFriendChangeOnlineState(Read<FriendChangeOnlineState>("{\"m\":45,\"f\":{\"p\":\"z\",\"s\":1}}"));
            Assert.Null(data.GetFriendDataWithId("z"));
            data.AddNewFriend(Read<FriendData>("{\"p\":\"z\",\"n\":\"Z\"}"));
            Assert.Equal(PlayerState.Online, data.GetFriendDataWithId("z").OnlineState);

            // s 3 moves x to Offline and fires a second event. The online count stays 1 because z
            // is now online.
            data.OnReceiveFriendChangeOnlineState(Read<FriendChangeOnlineState>("{\"m\":45,\"f\":{\"p\":\"x\",\"s\":3}}"));
            Assert.Equal(new[] { "x:Playing", "x:Offline" }, changes);
            Assert.Equal(1, data.NumberOfFriendsOnline());

            // A 45 before the profile, with no 44 yet: kept the same way.
            SocialServerData early = new SocialServerData();
            early.OnReceiveFriendChangeOnlineState(Read<FriendChangeOnlineState>("{\"m\":45,\"f\":{\"p\":\"x\",\"s\":1}}"));
            early.OnAuthentication(Read<AuthenticationResponse>("{\"m\":1,\"f\":[{\"p\":\"x\",\"n\":\"X\"}],\"q\":[],\"g\":[]}"));
            // With no 44 yet, the early 45 is still applied when authentication creates x.
            Assert.Equal(PlayerState.Online, early.GetFriendDataWithId("x").OnlineState);
        }
    }
}
