// Stands in for the game's social server ("entry point"): the TCP listener (JSON objects, port 6689)
// for login, friends, coins, items and leagues, and the HTTP POST listener for the "secure" account
// messages. Every reply is computed from what the Store holds; receipts are never accepted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Runs two listeners over one shared Store: a TCP listener that gives each client its own
    /// background thread, and an HTTP listener whose requests run on the thread pool. Start binds
    /// both listeners, writes the bound ports back into the options, and starts a one-second timer
    /// that calls WeekEnded once the week's end passes. A TCP client first receives message 51 with
    /// the build numbers. Its UTF-8 stream is then cut into brace-matched JSON objects, and each
    /// object is dispatched on its "m" field while Store.Lock is held. Replies carry "m" and an "r"
    /// error code, are written with a trailing newline under the connection's send lock, and reach
    /// other players only through the online map that Authenticate fills. POST bodies go through
    /// Secure under the same lock and are answered as one JSON object per request.
    /// </summary>
    public class SocialServer
    {
        private const int Build = 23, RenamePrice = 1000, PrestigePrice = 150, LotteryPrice = 100;
        private const int EarnCoinsReward = 25, VideoReward = 40, DoubleCoinShip = 1016;
        private readonly Store _store;
        private readonly Options _options;
        private readonly Dictionary<string, Connection> _online = new Dictionary<string, Connection>();
        private readonly Random _random = new Random();
        private TcpListener _listener;
        private readonly DateTime _started = DateTime.UtcNow;
        private DateTime _weekEnd;
        private Timer _weekTimer;
        private HttpListener _http;

        private class Connection
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public PlayerRecord Player;
            public string Endpoint;
            public readonly object SendLock = new object();
            public string Name { get { return Player != null ? Player.Username : Endpoint; } }
        }

        public SocialServer(Store store, Options options)
        {
            _store = store;
            _options = options;
        }

        /// <summary>The accounts this server holds (tests read and seed them; lock Store.Lock).</summary>
        public Store Store { get { return _store; } }

        public void Start()
        {
            IPAddress address;
            if (!IPAddress.TryParse(_options.Host, out address)) address = IPAddress.Loopback;
            _listener = new TcpListener(address, _options.SocialPort);
            _listener.Start();
            _options.SocialPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
            if (_options.PostPort == 0)
            {
                TcpListener probe = new TcpListener(address, 0);
                probe.Start();
                _options.PostPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _http = new HttpListener();
            _http.Prefixes.Add("http://" + _options.Host + ":" + _options.PostPort + "/");
            _http.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "social-accept" }.Start();
            new Thread(HttpLoop) { IsBackground = true, Name = "social-post" }.Start();
            _weekEnd = NextWeek();
            _weekTimer = new Timer(_ => { if (DateTime.UtcNow >= _weekEnd) { _weekEnd = NextWeek(); WeekEnded(); } }, null, 1000, 1000);
        }

        private static void Log(string line)
        {
            Console.WriteLine(line.Length > 200 ? line.Substring(0, 200) + "..." : line);
        }

        // ---------------------------------------------------------------- TCP

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                client.NoDelay = true;
                client.Client.SendTimeout = 5000;
                Connection conn = new Connection { Client = client, Stream = client.GetStream(), Endpoint = client.Client.RemoteEndPoint.ToString() };
                new Thread(() => ReadLoop(conn)) { IsBackground = true, Name = "social-client" }.Start();
            }
        }

        private void ReadLoop(Connection conn)
        {
            Log("social: connect " + conn.Name);
            Send(conn, new JObject { ["m"] = 51, ["v"] = Math.Max(Build, _options.ForceUpdateVersion),
                ["s"] = _options.ForceUpdateVersion > 0 ? _options.ForceUpdateVersion : Build, ["c"] = "", ["p"] = "" });
            Decoder decoder = Encoding.UTF8.GetDecoder();
            byte[] bytes = new byte[8192];
            char[] chars = new char[8192];
            StringBuilder pending = new StringBuilder();
            try
            {
                int read;
                while ((read = conn.Stream.Read(bytes, 0, bytes.Length)) > 0)
                {
                    pending.Append(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0));
                    foreach (string frame in TakeObjects(pending)) Receive(conn, frame);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            Disconnected(conn);
        }

        /// <summary>Cuts every complete {...} object (brace matching, strings skipped) off the front of the buffer.</summary>
        private static List<string> TakeObjects(StringBuilder buffer)
        {
            List<string> frames = new List<string>();
            string text = buffer.ToString();
            int depth = 0, start = -1, consumed = 0;
            bool inString = false, escaped = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                }
                else if (c == '"' && depth > 0) inString = true;
                else if (c == '{' && depth++ == 0) start = i;
                else if (c == '}' && depth > 0 && --depth == 0)
                {
                    frames.Add(text.Substring(start, i - start + 1));
                    consumed = i + 1;
                }
            }
            if (depth == 0) consumed = text.Length;
            buffer.Remove(0, consumed);
            return frames;
        }

        private void Receive(Connection conn, string frame)
        {
            Log("social <- " + conn.Name + " " + frame);
            JObject msg;
            try { msg = JObject.Parse(frame); }
            catch (JsonException) { return; }
            lock (_store.Lock)
            {
                try { Handle(conn, msg); }
                catch (Exception e) { Log("social: error on " + frame + ": " + e.Message); }
            }
        }

        private void Send(Connection conn, JObject message)
        {
            string text = message.ToString(Formatting.None);
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
            try
            {
                lock (conn.SendLock) conn.Stream.Write(bytes, 0, bytes.Length);
                Log("social -> " + conn.Name + " " + text);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Log("social: send failed to " + conn.Name);
            }
        }

        private void Push(string playerId, JObject message)
        {
            Connection conn;
            if (playerId != null && _online.TryGetValue(playerId, out conn)) Send(conn, message);
        }

        private void Disconnected(Connection conn)
        {
            Log("social: disconnect " + conn.Name);
            conn.Client.Close();
            lock (_store.Lock)
            {
                Connection current;
                if (conn.Player == null || !_online.TryGetValue(conn.Player.PlayerId, out current) || current != conn) return;
                _online.Remove(conn.Player.PlayerId);
                conn.Player.LastOnline = Store.NowMs();
                ChangeState(conn.Player, 3);
            }
        }

        /// <summary>Sets a player's state (1 online, 2 playing, 3 offline) and tells the online friends (push 45).</summary>
        public void SetPlayerState(string playerId, int state)
        {
            lock (_store.Lock)
            {
                PlayerRecord p = _store.Find(playerId);
                if (p != null) ChangeState(p, _online.ContainsKey(playerId) ? state : 3);
            }
        }

        /// <summary>Push 46 {t: 1 (daily challenge), i: key, s: stage}: one of the player's daily challenges is complete.</summary>
        public void DailyCompleted(string playerId, int key)
        {
            lock (_store.Lock) Push(playerId, new JObject { ["m"] = 46, ["r"] = 0, ["t"] = 1, ["i"] = key, ["s"] = 1 });
        }

        private void ChangeState(PlayerRecord p, int state)
        {
            p.State = state;
            foreach (string friend in p.Friends) Push(friend, new JObject { ["m"] = 45, ["r"] = 0, ["f"] = StateData(p) });
        }

        /// <summary>After a match: places the player and pushes 80 when the trophies crossed a league threshold.</summary>
        public void MatchEnded(PlayerRecord p, int trophiesBefore)
        {
            lock (_store.Lock)
            {
                bool wasPlaced = p.Placed;
                int before = p.League;
                p.Placed = true;
                p.League = _store.LeagueFor(p.Trophies);
                if (p.League == before) return;
                JObject change = new JObject { ["m"] = 80, ["p"] = p.PlayerId, ["l"] = LeagueState(p),
                    ["c"] = !wasPlaced ? 2 : p.League < before ? 0 : 1 };
                // Moving up earns the new league's entry prizes (its last prize tier in awards.json),
                // granted here; the client grants them too as it shows them ("z").
                if (p.League < before && _store.LeaguePrizes.TryGetValue(p.League, out JArray tiers) && tiers.Count > 0)
                    change["z"] = Grant(p, (JArray)tiers.Last);
                if (p.Trophies != 72) change["r"] = p.Trophies; // "r" 72 would read as the banned error code
                Push(p.PlayerId, change);
            }
        }

        // ---------------------------------------------------------------- TCP messages

        private void Handle(Connection conn, JObject msg)
        {
            int m = (int?)msg["m"] ?? 0;
            if (m == 1)
            {
                Authenticate(conn, msg);
                return;
            }
            PlayerRecord me = conn.Player;
            if (me == null)
            {
                if (m == 37) Send(conn, Reply(37));
                return;
            }
            PlayerRecord other = _store.Find((string)msg["p"]);
            switch (m)
            {
                case 2:
                case 10:
                    JObject server = Reply(m);
                    server["a"] = _options.Host;
                    server["p"] = _options.GamePort;
                    Send(conn, server);
                    break;
                case 11:
                    PlayerRecord invited = _store.Find((string)msg["f"]);
                    if (invited != null && me.Friends.Contains(invited.PlayerId))
                        Push(invited.PlayerId, new JObject { ["m"] = 35, ["r"] = 0, ["p"] = me.PlayerId,
                            ["s"] = (int)((long?)msg["s"] ?? 0), ["a"] = (string)msg["a"] });
                    Send(conn, Reply(11));
                    break;
                case 12:
                    if (me.VideosLeft <= 0)
                    {
                        Send(conn, Reply(12, 66));
                        break;
                    }
                    int video = me.OwnedPrestige.ContainsKey(DoubleCoinShip) ? 2 * VideoReward : VideoReward;
                    me.VideosLeft--;
                    me.VideosSeen++;
                    me.Coins += video;
                    Send(conn, With(Reply(12), "s", video, "h", 0));
                    break;
                case 17:
                    if (other == null || !me.Requests.Remove(other.PlayerId))
                    {
                        Send(conn, Reply(17, 38));
                        break;
                    }
                    other.Requests.Remove(me.PlayerId);
                    me.Friends.Add(other.PlayerId);
                    other.Friends.Add(me.PlayerId);
                    Send(conn, With(Reply(17), "p", other.PlayerId));
                    Push(other.PlayerId, new JObject { ["m"] = 33, ["r"] = 0, ["f"] = FriendData(me) });
                    Push(other.PlayerId, new JObject { ["m"] = 45, ["r"] = 0, ["f"] = StateData(me) });
                    Send(conn, new JObject { ["m"] = 45, ["r"] = 0, ["f"] = StateData(other) });
                    break;
                case 18:
                    if (other != null && me.Friends.Remove(other.PlayerId))
                    {
                        other.Friends.Remove(me.PlayerId);
                        Push(other.PlayerId, new JObject { ["m"] = 34, ["r"] = 0, ["p"] = me.PlayerId });
                    }
                    Send(conn, With(Reply(18), "p", (string)msg["p"]));
                    break;
                case 19:
                    me.Requests.Remove((string)msg["p"]);
                    Send(conn, Reply(19));
                    break;
                case 22:
                    int error = other == null ? 37 : other == me ? 35 : me.Friends.Contains(other.PlayerId) ? 36 : 0;
                    if (error != 0)
                    {
                        Send(conn, Reply(22, error));
                        break;
                    }
                    if (!other.Requests.Contains(me.PlayerId)) other.Requests.Add(me.PlayerId);
                    Send(conn, With(Reply(22), "f", FriendData(other)));
                    Push(other.PlayerId, new JObject { ["m"] = 32, ["r"] = 0, ["f"] = FriendData(me) });
                    break;
                case 31:
                    Send(conn, With(Reply(31), "f", new JArray(Search(me, (string)msg["n"] ?? "", (int?)msg["t"]).Select(FriendData))));
                    break;
                case 37:
                    Send(conn, Reply(37));
                    break;
                case 43:
                    me.PushA = (int?)msg["sa"] ?? me.PushA;
                    me.PushB = (int?)msg["sb"] ?? me.PushB;
                    me.PushC = (int?)msg["sc"] ?? me.PushC;
                    Send(conn, Reply(43));
                    break;
                case 45:
                    ChangeState(me, (int?)msg["s"] ?? 1); // no reply: a 45 without "f" breaks the client
                    break;
                case 48:
                    ClaimDaily(conn, me, msg);
                    break;
                case 65:
                    int earn = (int?)msg["a"] ?? 0;
                    if (earn != 2 && earn != 3 || me.EarnCoins.Contains(earn))
                    {
                        Send(conn, With(Reply(65, 75), "i", earn));
                        break;
                    }
                    me.EarnCoins.Add(earn);
                    me.Coins += EarnCoinsReward;
                    Send(conn, With(Reply(65), "i", earn, "s", EarnCoinsReward));
                    break;
                case 81:
                    MyLeague(conn, me);
                    break;
                case 82:
                case 84:
                    List<PlayerRecord> elite = Ranked().Take(50).ToList();
                    Send(conn, LeagueList(m, me, elite.Count > 0 ? elite[0] : me, elite));
                    break;
                case 83:
                    List<PlayerRecord> friends = me.Friends.Select(_store.Find).Where(f => f != null).Append(me)
                        .OrderBy(f => f.League).ThenByDescending(f => f.Trophies).ToList();
                    Send(conn, LeagueList(m, me, me, friends));
                    break;
                case 85:
                case 86:
                case 87:
                    if (other != null) Send(conn, With(Reply(m), "p", RankedPlayer(other)));
                    break;
                case 102:
                    Send(conn, With(Reply(102), "p", RankedPlayer(Ranked().FirstOrDefault() ?? me)));
                    break;
                case 91:
                    me.LeagueRewards = null;
                    Send(conn, Reply(91));
                    break;
                case 93:
                    if (m == 93) me.RatedApp = true;
                    Send(conn, Reply(m));
                    break;
                case 98:
                    Lottery(conn, me, (int?)msg["t"] ?? 0);
                    break;
                case 99:
                    int ship = (int?)msg["s"] ?? 0;
                    bool ownsShip = me.OwnedPrestige.ContainsKey(ship) || _store.Ships.ContainsKey(ship) && _store.Ships[ship].preOwned;
                    if (ownsShip) me.ActiveShip = ship;
                    Send(conn, ownsShip ? With(Reply(99), "s", ship) : Reply(99, 26));
                    break;
                case 100:
                    Prestige(conn, me, (int?)msg["s"] ?? 0);
                    break;
                case 101:
                    int hat = (int?)msg["h"] ?? 0;
                    bool ownsHat = hat == 0 || me.OwnedPrestige.ContainsKey(hat) || _store.Hats.ContainsKey(hat) && _store.Hats[hat].preOwned;
                    if (ownsHat) me.ActiveHat = hat;
                    Send(conn, Reply(101, ownsHat ? 0 : 26));
                    break;
                case 103:
                    int won = (int?)msg["r"] ?? 0;
                    if (me.GamesPlayed == 0 && !me.Placed && won > 0)
                    {
                        me.Trophies += won;
                        MatchEnded(me, 0);
                    }
                    Send(conn, Reply(103));
                    break;
                default:
                    Log("social: no answer for m " + m);
                    break;
            }
        }

        private void Authenticate(Connection conn, JObject msg)
        {
            PlayerRecord p = _store.Find((string)msg["p"]);
            if (p == null || p.Token != (string)msg["a"])
            {
                Send(conn, Reply(1, 43));
                return;
            }
            long bannedUntil = IsBanned(p.PlayerId) || IsBanned(p.Username) ? Store.NowMs() + 24L * 3600 * 1000 : p.BannedUntilMs;
            if (bannedUntil > Store.NowMs())
            {
                Send(conn, With(Reply(1, 72), "d", bannedUntil));
                return;
            }
            conn.Player = p;
            _online[p.PlayerId] = conn;
            p.PushToken = (string)msg.SelectToken("u.t") ?? p.PushToken;
            _store.RefreshDaily(p);
            p.State = 1;
            p.LastOnline = Store.NowMs();
            JArray states = new JArray(p.Friends.Select(_store.Find).Where(f => f != null).Select(StateData));
            Send(conn, new JObject { ["m"] = 44, ["r"] = 0, ["f"] = states });
            Send(conn, Profile(p));
            ChangeState(p, 1);
        }

        private bool IsBanned(string nameOrId)
        {
            return _options.Banned != null && _options.Banned.Any(b => string.Equals(b, nameOrId, StringComparison.OrdinalIgnoreCase));
        }

        private JObject Profile(PlayerRecord p)
        {
            JObject items = new JObject();
            foreach (KeyValuePair<int, int> item in p.OwnedPrestige)
                items[item.Key.ToString(CultureInfo.InvariantCulture)] = new JObject { ["p"] = item.Value, ["t"] = p.OwnedSince.TryGetValue(item.Key, out long since) ? since : 0 };
            JObject daily = new JObject();
            foreach (KeyValuePair<int, DailyChallenge> d in p.Daily)
                daily[d.Key.ToString(CultureInfo.InvariantCulture)] = new JObject { ["p"] = d.Value.Progress, ["a"] = d.Value.Completed, ["c"] = d.Value.Awarded };
            DateTime now = DateTime.UtcNow;
            return new JObject
            {
                ["m"] = 1, ["r"] = 0, ["u"] = p.Username, ["t"] = p.NameCode, ["d"] = p.Coins, ["h"] = 0,
                ["f"] = new JArray(p.Friends.Select(_store.Find).Where(f => f != null).Select(FriendData)),
                ["q"] = new JArray(p.Requests.Select(_store.Find).Where(f => f != null).Select(FriendData)),
                ["g"] = new JArray(), ["i"] = items, ["bb"] = p.ActiveShip, ["bi"] = p.ActiveHat,
                ["sa"] = p.PushA, ["sb"] = p.PushB, ["sc"] = p.PushC, ["ao"] = p.HasRenamed ? 1 : 0, ["b"] = p.Email ?? "",
                ["v"] = new JObject { ["heyzap"] = 1.0 }, ["ar"] = p.VideosLeft, ["as"] = !p.RatedApp,
                ["fc"] = p.GamesPlayed, ["fd"] = daily, ["fe"] = (long)(now.Date.AddDays(1) - now).TotalMilliseconds,
                ["fm"] = LeagueState(p), ["fn"] = p.LeagueRewards, ["bc"] = new JArray(p.EarnCoins), ["bd"] = p.VideosSeen,
                ["be"] = p.Tier1Buys, ["bf"] = p.Tier2Buys, ["bg"] = p.Tier3Buys, ["bh"] = p.PrestigeBuys
            };
        }

        private void ClaimDaily(Connection conn, PlayerRecord me, JObject msg)
        {
            int key;
            int.TryParse((string)msg["a"], NumberStyles.Integer, CultureInfo.InvariantCulture, out key);
            DailyChallenge challenge;
            if (!me.Daily.TryGetValue(key, out challenge) || challenge.Completed != 1 || challenge.Awarded != 0)
            {
                Send(conn, With(Reply(48, 45), "i", key));
                return;
            }
            int reward = _store.Challenges.TryGetValue(key, out ChallengeConfig config) ? config.softCurrencyReward : 0;
            challenge.Awarded = 1;
            me.Coins += reward;
            Send(conn, With(Reply(48), "s", reward, "h", 0, "i", key));
        }

        private void Lottery(Connection conn, PlayerRecord me, int tier)
        {
            if (tier < 1 || tier > 3 || me.Coins < tier * LotteryPrice)
            {
                Send(conn, Reply(98, tier < 1 || tier > 3 ? 1 : 61));
                return;
            }
            List<KeyValuePair<int, ItemConfig>> lacking = _store.Ships.Concat(_store.Hats)
                .Where(i => !me.OwnedPrestige.ContainsKey(i.Key) && Prizeable(i)).ToList();
            List<KeyValuePair<int, ItemConfig>> pool = lacking.Where(i => i.Value.tier == tier).ToList();
            if (pool.Count == 0) pool = lacking.Where(i => i.Value.tier <= tier).ToList();
            if (pool.Count == 0) pool = lacking;
            if (pool.Count == 0) pool = _store.Ships.Where(i => me.OwnedPrestige.ContainsKey(i.Key) && Prizeable(i)).ToList();
            if (pool.Count == 0)
            {
                Send(conn, Reply(98, 25));
                return;
            }
            int prize = pool[_random.Next(pool.Count)].Key;
            me.Coins -= tier * LotteryPrice;
            if (tier == 1) me.Tier1Buys++;
            else if (tier == 2) me.Tier2Buys++;
            else me.Tier3Buys++;
            int prestige = _store.Give(me, prize);
            // A box above a ship's tier adds a prestige level per tier, as the client animates its stars.
            if (_store.Ships.TryGetValue(prize, out ItemConfig ship) && tier > ship.tier) me.OwnedPrestige[prize] = prestige += tier - ship.tier;
            Send(conn, With(Reply(98), "s", prize, "p", prestige, "c", me.Coins));
        }

        private static bool Prizeable(KeyValuePair<int, ItemConfig> item)
        {
            return !item.Value.weeklyPrice && !item.Value.preOwned && item.Key != DoubleCoinShip && item.Value.minBuild <= Build;
        }

        private void Prestige(Connection conn, PlayerRecord me, int ship)
        {
            // The starter ship 1000 never has prestige (the client shows none for it).
            int error = ship == 1000 || !_store.Ships.ContainsKey(ship) || !me.OwnedPrestige.ContainsKey(ship) ? 26 : me.Coins < PrestigePrice ? 61 : 0;
            if (error != 0)
            {
                Send(conn, Reply(100, error));
                return;
            }
            me.Coins -= PrestigePrice;
            me.PrestigeBuys++;
            int prestige = _store.Give(me, ship);
            Send(conn, With(Reply(100), "s", ship, "p", prestige, "c", me.Coins));
        }

        private IEnumerable<PlayerRecord> Search(PlayerRecord me, string name, int? code)
        {
            name = name.Trim();
            return _store.Players.Values.Where(p => p != me && (code > 0
                    ? p.NameCode == code && string.Equals(p.Username, name, StringComparison.OrdinalIgnoreCase)
                    : name.Length > 0 && p.Username.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
                .Take(20);
        }

        // ---------------------------------------------------------------- leagues

        /// <summary>Placed players, best first: by league (Elite 0 first), then trophies.</summary>
        private IEnumerable<PlayerRecord> Ranked()
        {
            return _store.Players.Values.Where(p => p.Placed).OrderBy(p => p.League).ThenByDescending(p => p.Trophies)
                .ThenBy(p => p.Username, StringComparer.OrdinalIgnoreCase);
        }

        private void MyLeague(Connection conn, PlayerRecord me)
        {
            JObject reply = With(Reply(81), "t", (long)(NextWeek() - DateTime.UtcNow).TotalSeconds);
            if (me.Placed)
            {
                List<PlayerRecord> league = Ranked().Where(p => p.League == me.League).Take(100).ToList();
                if (!league.Contains(me)) league.Add(me);
                reply = LeagueList(81, me, me, league);
                reply["d"] = me.League < 5;
            }
            Send(conn, reply);
        }

        private JObject LeagueList(int m, PlayerRecord me, PlayerRecord selected, List<PlayerRecord> list)
        {
            return With(Reply(m), "p", RankedPlayer(selected), "l", new JArray(list.Select(RankedPlayerMin)),
                "t", (long)(NextWeek() - DateTime.UtcNow).TotalSeconds, "s", LeagueState(me), "d", false);
        }

        /// <summary>The end of the league week: Monday 00:00 UTC, or every --week-seconds from the start.</summary>
        private DateTime NextWeek()
        {
            if (_options.WeekSeconds > 0)
                return _started.AddSeconds(((long)(DateTime.UtcNow - _started).TotalSeconds / _options.WeekSeconds + 1) * _options.WeekSeconds);
            DateTime today = DateTime.UtcNow.Date;
            int days = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            return today.AddDays(days == 0 ? 7 : days);
        }

        private JObject LeagueState(PlayerRecord p)
        {
            DateTime now = DateTime.UtcNow;
            int placement = p.Placed ? Ranked().Where(r => r.League == p.League).TakeWhile(r => r != p).Count() + 1 : 0;
            return new JObject { ["l"] = p.League, ["d"] = 0, ["p"] = placement,
                ["w"] = ISOWeek.GetYear(now) + "-" + ISOWeek.GetWeekOfYear(now).ToString("00", CultureInfo.InvariantCulture) };
        }

        private JObject RankedPlayer(PlayerRecord p)
        {
            List<int> ships = p.OwnedPrestige.Keys.Where(_store.Ships.ContainsKey).ToList();
            return new JObject
            {
                ["u"] = p.Username, ["t"] = p.NameCode, ["r"] = p.Trophies, ["ae"] = p.GamesPlayed,
                ["wr"] = p.GamesPlayed > 0 ? (float)p.Wins / p.GamesPlayed : 0f, ["z"] = p.Kills, ["aa"] = p.Deaths,
                ["ab"] = p.Suicides, ["i"] = p.PlayerId, ["ca"] = p.ActiveShip, ["cb"] = ships.Count,
                ["cc"] = ships.Select(s => p.OwnedPrestige[s]).DefaultIfEmpty(0).Max(),
                ["cd"] = p.OwnedPrestige.TryGetValue(p.ActiveShip, out int prestige) ? prestige : 0, ["ce"] = p.ActiveHat
            };
        }

        private JObject RankedPlayerMin(PlayerRecord p)
        {
            return new JObject { ["fh"] = LeagueState(p), ["_id"] = p.PlayerId, ["u"] = p.Username, ["t"] = p.NameCode, ["r"] = p.Trophies };
        }

        /// <summary>
        /// The week's end: every placed player in the top three tiers of a league with prizes (places 1, 2-4, 5-10,
        /// as the league list's headers I-III) gets that tier's prizes of awards.json, granted here and pushed as 90;
        /// they stay as the login's "fn" until the client marks them seen (91).
        /// </summary>
        public void WeekEnded()
        {
            lock (_store.Lock)
            {
                foreach (IGrouping<int, PlayerRecord> league in Ranked().GroupBy(p => p.League).ToList())
                {
                    int place = 0;
                    foreach (PlayerRecord p in league)
                    {
                        int tier = ++place <= 1 ? 0 : place <= 4 ? 1 : place <= 10 ? 2 : 3;
                        if (!_store.LeaguePrizes.TryGetValue(p.League, out JArray tiers) || tier >= tiers.Count) continue;
                        p.LeagueRewards = new JObject { ["l"] = LeagueState(p), ["p"] = Grant(p, (JArray)tiers[tier]) };
                        if (p.Trophies != 72) p.LeagueRewards["r"] = p.Trophies; // "r" 72 would read as the banned error code
                        Push(p.PlayerId, With((JObject)p.LeagueRewards.DeepClone(), "m", 90));
                    }
                }
            }
        }

        /// <summary>Adds prizes to the account as the client does: coins, or an item it lacks (an owned item keeps its prestige).</summary>
        private JArray Grant(PlayerRecord p, JArray prizes)
        {
            foreach (JToken prize in prizes)
            {
                int itemId = (int?)prize["itemId"] ?? 0;
                if ((string)prize["type"] == "SOFT_CURRENCY") p.Coins += (int?)prize["amount"] ?? 0;
                else if ((string)prize["type"] == "ITEM" && !p.OwnedPrestige.ContainsKey(itemId)) _store.Give(p, itemId);
            }
            return (JArray)prizes.DeepClone();
        }

        // ---------------------------------------------------------------- payload helpers

        private static JObject Reply(int m, int error = 0)
        {
            return new JObject { ["m"] = m, ["r"] = error };
        }

        private static JObject With(JObject o, params object[] pairs)
        {
            for (int i = 0; i < pairs.Length; i += 2) o[(string)pairs[i]] = pairs[i + 1] is JToken t ? t : JToken.FromObject(pairs[i + 1]);
            return o;
        }

        private static JObject FriendData(PlayerRecord p)
        {
            return new JObject { ["p"] = p.PlayerId, ["n"] = p.Username, ["t"] = p.NameCode, ["i"] = 0, ["u"] = p.PushToken != null, ["f"] = 0, ["l"] = p.LastOnline };
        }

        private static JObject StateData(PlayerRecord p)
        {
            return new JObject { ["p"] = p.PlayerId, ["s"] = p.State, ["g"] = 0, ["z"] = 0 };
        }

        // ---------------------------------------------------------------- HTTP POST (secure messages)

        private void HttpLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _http.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Post(context));
            }
        }

        private void Post(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Log("post <- " + body);
            JObject reply;
            try
            {
                JObject msg = JObject.Parse(body);
                lock (_store.Lock) reply = Secure(msg);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is ArgumentException || e is InvalidCastException)
            {
                reply = Reply(0, 1);
            }
            string text = reply.ToString(Formatting.None);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            Log("post -> " + text);
        }

        private JObject Secure(JObject msg)
        {
            int m = (int?)msg["m"] ?? 0;
            PlayerRecord me = _store.Find((string)msg["p"]);
            bool authorised = me != null && me.Token == (string)msg["a"];
            switch (m)
            {
                case 1:
                    string name = ((string)msg["u"] ?? "").Replace(" ", "");
                    if (!ValidName(name)) return Reply(1, 1);
                    PlayerRecord p = _store.Register(name, (string)msg["d"]);
                    return With(Reply(1), "p", p.PlayerId, "u", p.Username, "t", p.NameCode, "a", p.Token, "ab", "A");
                case 2:
                    PlayerRecord device = _store.FindByDevice((string)msg["d"]);
                    return device == null ? Reply(2, 17) : With(Reply(2), "p", device.PlayerId, "a", device.Token);
                case 3:
                    PlayerRecord account = _store.FindByEmail((string)msg["e"]);
                    if (account == null || account.Password == null || account.Password != (string)msg["w"]) return Reply(3, 17);
                    return With(Reply(3), "p", account.PlayerId, "a", account.Token);
                case 5:
                    string newName = ((string)msg["u"] ?? "").Replace(" ", "");
                    if (!authorised) return Reply(5, 14);
                    if (string.Equals(newName, me.Username, StringComparison.OrdinalIgnoreCase)) return Reply(5, 15);
                    if (IsBanned(newName)) return Reply(5, 70);
                    if (!ValidName(newName)) return Reply(5, 1);
                    // Settings takes 1000 off locally on success; post-game also handles "can't afford" (16)
                    if (me.Coins < RenamePrice) return Reply(5, 16);
                    me.Coins -= RenamePrice;
                    me.Username = newName;
                    me.NameCode = _store.NewNameCode(newName);
                    me.HasRenamed = true;
                    return With(Reply(5), "u", me.Username, "t", me.NameCode);
                case 7:
                    string email = (string)msg["e"], password = (string)msg["w"];
                    if (!authorised) return Reply(7, 10);
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Reply(7, 13);
                    PlayerRecord holder = _store.FindByEmail(email);
                    if (holder != null && holder != me) return Reply(7, 11);
                    me.Email = email;
                    me.Password = password;
                    return Reply(7);
                case 10:
                    return With(Reply(10, 8), "x", (int?)msg["x"] ?? 0);
                case 12:
                    return With(Reply(12, 4), "x", (int?)msg["x"] ?? 0);
                case 17:
                    PlayerRecord known = _store.FindByDevice((string)msg["d"]);
                    return known == null ? Reply(17) : With(Reply(17), "u", known.Username);
                default:
                    return Reply(m, 1);
            }
        }

        /// <summary>Names travel inside JSON objects and game-server frames: no braces, brackets, commas or quotes.</summary>
        private static bool ValidName(string name)
        {
            return name.Length > 0 && name.Length <= 20 && name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.');
        }
    }
}
