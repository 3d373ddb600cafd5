// Stands in for the game's game server (TCP, port 6789). Client -> server: one line per message,
// JSON arrays [id,...] and the handshake object {"m":5,"t":type,"p":playerId[,"g":session]}.
// Server -> client: frames "[id,...]" that the client splits on commas. It runs quick matches with
// bots the client drives, friend games (lobby, kick, chat, start), relays in-match messages to the
// other clients of a match, arms pickups, sends world events, offers and most wanted, tracks daily
// challenge progress, and ends each match with the results, written back to the Store.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class GameServer
    {
        /// <summary>Pickups per level: the children of the level prefab's "Heart Pickups" and "Coin Pickups".</summary>
        public int HeartPickups = 3, CoinPickups = 6;
        /// <summary>Seconds: quick-match wait for more players, scene load, countdown, pickup respawn.</summary>
        public double JoinSeconds = 1.5, LoadSeconds = 2, CountdownSeconds = 5, RearmSeconds = 15;
        private const int QuickShips = 8, MaxFriendPlayers = 4, OfferCost = 25;
        // ApplicationConfig.TrophyPrizes: the client reverses "r" (sent best first) and gives index i this prize.
        private static readonly int[] TrophyPrizes = { 5, 6, 8, 10, 12, 14, 16, 20 };
        private static readonly int[] Relayed = { 1, 10, 11, 12, 13, 14, 51, 52, 53, 56, 58 };
        private static readonly int[] EventTypes = { 2, 4, 5 }; // kraken, thunderstorm, ghost ship
        private static readonly string[] BotNames = { "Redbeard", "Salty Sam", "Mad Molly", "One Eye", "Barnacle Bill", "Long John", "Gunpowder Gus" };

        private readonly Store _store;
        private readonly SocialServer _social;
        private readonly Options _options;
        private readonly List<GameMatch> _matches = new List<GameMatch>();
        private readonly List<GamePeer> _peers = new List<GamePeer>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Random _random = new Random();
        private TcpListener _listener;
        private int _nextIdentity = 1;
        private long _nextSessionId = 1000, _nextPingMs;

        public GameServer(Store store, SocialServer social, Options options)
        {
            _store = store;
            _social = social;
            _options = options;
        }

        public void Start()
        {
            IPAddress address;
            if (!IPAddress.TryParse(_options.Host, out address)) address = IPAddress.Loopback;
            _listener = new TcpListener(address, _options.GamePort);
            _listener.Start();
            _options.GamePort = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "game accept" }.Start();
            new Thread(TickLoop) { IsBackground = true, Name = "game tick" }.Start();
        }

        /// <summary>A friend-game lobby for this host; its handshake (type 3) then takes it over.</summary>
        public string NewCustomSession(string hostPlayerId)
        {
            lock (_store.Lock)
            {
                GameMatch m = NewMatch(3);
                m.HostPlayerId = hostPlayerId;
                return m.SessionId.ToString();
            }
        }

        // Everything runs under the Store's lock; calls into the social server are queued and run after it.
        private void Locked(Action<List<Action>> work)
        {
            List<Action> after = new List<Action>();
            lock (_store.Lock) work(after);
            foreach (Action a in after) a();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                GamePeer peer = new GamePeer(tcp);
                lock (_store.Lock) _peers.Add(peer);
                Console.WriteLine("game: connection from " + peer.Label);
                peer.Send(39);
                new Thread(() => ReadLoop(peer)) { IsBackground = true, Name = "game reader" }.Start();
            }
        }

        private void ReadLoop(GamePeer peer)
        {
            try
            {
                StreamReader reader = new StreamReader(peer.Tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    Console.WriteLine("game <-  " + peer.Label + " " + line);
                    try { Handle(peer, line); }
                    catch (Exception e) { Console.WriteLine("game: bad message from " + peer.Label + ": " + e.Message); }
                }
            }
            catch (Exception) { }
            Console.WriteLine("game: " + peer.Label + " disconnected");
            Locked(after => Leave(peer, after));
        }

        private void Handle(GamePeer peer, string line)
        {
            if (line.StartsWith("{"))
            {
                Handshake(peer, JObject.Parse(line));
                return;
            }
            if (!line.StartsWith("[") || !line.EndsWith("]")) return;
            string[] parts = line.Substring(1, line.Length - 2).Split(',');
            int id = Int(parts, 0);
            Locked(after =>
            {
                GameMatch m = peer.Match;
                if (Array.IndexOf(Relayed, id) >= 0)
                {
                    if (m == null || m.Phase == MatchPhase.Lobby || m.Phase == MatchPhase.Over) return;
                    foreach (GamePeer other in m.Peers.Where(p => p != peer)) other.Frame(line);
                    Count(m, id, parts);
                    return;
                }
                switch (id)
                {
                    case 38: peer.Send(38); break;
                    case 28: Kick(peer, m, Int(parts, 1)); break;
                    case 29: if (m != null && m.Host == peer && (m.Phase == MatchPhase.Lobby || m.Phase == MatchPhase.Over)) Begin(m, after); break;
                    case 35:
                        string text = parts.Length > 1 ? Clean(parts[1], "") : "";
                        if (m != null && text.Length > 0) m.SendAll(35, 1, peer.Ship.Name, text);
                        break;
                    case 66: AcceptOffer(peer, m, Int(parts, 1)); break;
                    case 67: if (m != null && m.Host == peer) HostBack(m, peer); break;
                }
            });
        }

        private void Handshake(GamePeer peer, JObject h)
        {
            int type = (int?)h["t"] ?? 1;
            string playerId = (string)h["p"];
            long session = (long?)h["g"] ?? -1;
            Locked(after =>
            {
                if (peer.Ship != null) return;
                PlayerRecord rec = _store.Find(playerId) ?? new PlayerRecord { PlayerId = playerId ?? "guest", Username = "Guest" };
                int prestige;
                peer.PlayerId = rec.PlayerId;
                peer.GameType = type;
                peer.Identity = _nextIdentity++;
                peer.Ship = new GameShip
                {
                    Identity = peer.Identity, PlayerId = rec.PlayerId, Name = Clean(rec.Username, "Player"), ShipType = rec.ActiveShip,
                    Prestige = rec.OwnedPrestige.TryGetValue(rec.ActiveShip, out prestige) ? prestige : -1,
                    Hat = rec.ActiveHat, League = rec.League, Peer = peer, Record = rec
                };
                GameMatch m;
                if (type == 4)
                {
                    m = _matches.FirstOrDefault(x => x.GameType == 3 && x.SessionId == session && x.Host != null);
                    if (m == null) peer.Send(32);
                    else if (m.Phase != MatchPhase.Lobby && m.Phase != MatchPhase.Over) peer.Send(37);
                    else if (m.Ships.Count >= MaxFriendPlayers) peer.Send(36);
                    else
                    {
                        Join(m, peer);
                        m.SendAll(35, 2, peer.Ship.Name);
                    }
                }
                else if (type == 3)
                {
                    m = _matches.FirstOrDefault(x => x.GameType == 3 && x.Host == null && x.HostPlayerId == rec.PlayerId) ?? NewMatch(3);
                    m.Host = peer;
                    m.HostPlayerId = rec.PlayerId;
                    peer.Send(27, m.SessionId);
                    Join(m, peer);
                }
                else
                {
                    m = _matches.FirstOrDefault(x => x.GameType == 1 && x.Phase == MatchPhase.Lobby && x.Ships.Count < QuickShips) ?? NewMatch(1);
                    Join(m, peer);
                }
            });
        }

        private GameMatch NewMatch(int gameType)
        {
            GameMatch m = new GameMatch { GameType = gameType, SessionId = _nextSessionId++ };
            NewLevel(m);
            _matches.Add(m);
            return m;
        }

        private void NewLevel(GameMatch m)
        {
            m.LevelId = _random.Next(1, 3);
            m.Seed = _random.Next(1, 100000);
        }

        private void Join(GameMatch m, GamePeer peer)
        {
            foreach (GamePeer other in m.Peers) other.Send(peer.Ship.Create(3));
            peer.Match = m;
            m.Ships.Add(peer.Ship);
            Roster(m, peer);
        }

        /// <summary>Identity, level, clock, then every ship: the own one, the bots this client drives ([46]), the rest ([3]).</summary>
        private void Roster(GameMatch m, GamePeer peer)
        {
            peer.Send(2, peer.Identity);
            peer.Send(8, m.LevelId, m.Seed);
            peer.Send(17, m.Clock.ElapsedMilliseconds);
            peer.Send(peer.Ship.Create(3));
            foreach (GameShip s in m.Ships.Where(s => s != peer.Ship)) peer.Send(s.Create(s.Bot && s.Peer == peer ? 46 : 3));
        }

        /// <summary>Starts a match: bots for a quick match, the roster again after [29] for a friend game, then [62].</summary>
        private void Begin(GameMatch m, List<Action> after)
        {
            List<GamePeer> peers = m.Peers.ToList();
            if (m.GameType == 1)
            {
                int league = peers[0].Ship.League, first = _random.Next(BotNames.Length);
                for (int i = 0; m.Ships.Count < QuickShips; i++)
                {
                    int identity = _nextIdentity++;
                    GameShip bot = new GameShip
                    {
                        Identity = identity, PlayerId = "bot" + identity, Name = BotNames[(first + i) % BotNames.Length], Bot = true,
                        ShipType = Pick(_store.Ships.Keys, 1000), Prestige = _random.Next(-1, 2), Hat = Pick(_store.Hats.Keys, 0),
                        League = league, Peer = peers[i % peers.Count]
                    };
                    m.Ships.Add(bot);
                    foreach (GamePeer p in peers) p.Send(bot.Create(bot.Peer == p ? 46 : 3));
                }
            }
            else
            {
                m.Ships.RemoveAll(s => s.Bot);
                foreach (GameShip s in m.Ships) s.Kills = s.Deaths = s.Skulls = s.Coins = 0;
                NewLevel(m);
                foreach (GamePeer p in peers) p.Send(29);
                foreach (GamePeer p in peers) Roster(m, p);
            }
            m.EventSent = false;
            m.MostWanted = -1;
            m.HeartArmed = new bool[HeartPickups];
            m.CoinArmed = new bool[CoinPickups];
            m.HeartRearm = new long[HeartPickups];
            m.CoinRearm = new long[CoinPickups];
            m.SendAll(62);
            m.Enter(MatchPhase.Loading);
            foreach (GamePeer p in peers)
            {
                string id = p.PlayerId;
                after.Add(() => _social.SetPlayerState(id, 2));
            }
        }

        private int Pick(ICollection<int> ids, int none)
        {
            return ids.Count == 0 ? none : ids.ElementAt(_random.Next(ids.Count));
        }

        private void TickLoop()
        {
            while (true)
            {
                Thread.Sleep(100);
                try { Locked(Tick); }
                catch (Exception e) { Console.WriteLine("game: tick failed: " + e); }
            }
        }

        private void Tick(List<Action> after)
        {
            long now = _clock.ElapsedMilliseconds;
            if (now >= _nextPingMs)
            {
                _nextPingMs = now + 2000;
                foreach (GamePeer p in _peers.Where(p => p.Ship != null)) p.Send(16, now);
            }
            foreach (GameMatch m in _matches.ToList())
            {
                double t = m.PhaseSeconds;
                if (m.Phase == MatchPhase.Lobby && m.GameType == 1 && t >= JoinSeconds) Begin(m, after);
                else if (m.Phase == MatchPhase.Loading && t >= LoadSeconds)
                {
                    Rearm(m, m.HeartArmed, m.HeartRearm, 47, true);
                    Rearm(m, m.CoinArmed, m.CoinRearm, 57, true);
                    m.SendAll(5);
                    m.Enter(MatchPhase.Countdown);
                }
                else if (m.Phase == MatchPhase.Countdown && t >= CountdownSeconds)
                {
                    m.SendAll(6);
                    m.Enter(MatchPhase.Running);
                }
                else if (m.Phase == MatchPhase.Running)
                {
                    Rearm(m, m.HeartArmed, m.HeartRearm, 47, false);
                    Rearm(m, m.CoinArmed, m.CoinRearm, 57, false);
                    if (!m.EventSent && t >= _options.MatchSeconds * 0.4)
                    {
                        m.EventSent = true;
                        m.SendAll(59, EventTypes[_random.Next(EventTypes.Length)], m.Clock.ElapsedMilliseconds + 3000, 0, 1);
                    }
                    if (t >= _options.MatchSeconds) End(m, after);
                }
            }
        }

        private void Rearm(GameMatch m, bool[] armed, long[] due, int messageId, bool all)
        {
            for (int i = 0; i < armed.Length; i++)
            {
                if (armed[i] || !(all || m.Clock.ElapsedMilliseconds >= due[i])) continue;
                armed[i] = true;
                m.SendAll(messageId, i);
            }
        }

        /// <summary>Scores from the damage [12], kill [13] and pickup [10]/[58] messages the owners of the ships send.</summary>
        private void Count(GameMatch m, int id, string[] parts)
        {
            if (m.Phase != MatchPhase.Running && m.Phase != MatchPhase.Countdown) return;
            if (id == 12)
            {
                GameShip damager = m.Find(Int(parts, 6));
                if (damager != null) Score(damager, "skulls", 1);
            }
            else if (id == 13)
            {
                GameShip victim = m.Find(Int(parts, 1)), killer = m.Find(Int(parts, 2));
                if (victim != null) victim.Deaths++;
                if (killer != null && killer != victim)
                {
                    killer.Kills++;
                    Score(killer, "kills", 1);
                    Score(killer, "skulls", Int(parts, 6));
                }
                if (victim != null && !victim.Bot && m.Phase == MatchPhase.Running)
                {
                    victim.Peer.OfferType = EventTypes[_random.Next(EventTypes.Length)];
                    victim.Peer.OfferCost = OfferCost;
                    victim.Peer.Send(65, victim.Peer.OfferType, OfferCost);
                }
            }
            else if (id == 10 || id == 58)
            {
                bool[] armed = id == 10 ? m.HeartArmed : m.CoinArmed;
                long[] due = id == 10 ? m.HeartRearm : m.CoinRearm;
                int index = Int(parts, 2);
                if (index < 0 || index >= armed.Length || !armed[index]) return;
                armed[index] = false;
                due[index] = m.Clock.ElapsedMilliseconds + (long)(RearmSeconds * 1000);
                GameShip picker = m.Find(Int(parts, 1));
                if (id == 58 && picker != null) Score(picker, "coins", 1);
            }
            GameShip best = m.Ships.Where(s => s.Skulls > 0).OrderByDescending(s => s.Skulls).FirstOrDefault();
            GameShip current = m.Find(m.MostWanted);
            if (best != null && best != current && (current == null || best.Skulls > current.Skulls))
            {
                m.MostWanted = best.Identity;
                m.SendAll(49, best.Identity);
            }
        }

        private void Score(GameShip s, string kind, int amount)
        {
            if (kind == "skulls") s.Skulls += amount;
            if (kind == "coins") s.Coins += amount;
            Daily(s, kind, amount);
        }

        /// <summary>Advances the player's daily challenges of this kind: [61,key,progress], and [63,key] with the social push 46 on reaching the goal.</summary>
        private void Daily(GameShip s, string kind, int amount)
        {
            if (s.Bot || s.Record == null || amount <= 0) return;
            foreach (KeyValuePair<int, DailyChallenge> d in s.Record.Daily)
            {
                ChallengeConfig c;
                if (d.Value.Completed != 0 || !_store.Challenges.TryGetValue(d.Key, out c) || c.goal <= 0 || ChallengeKind(c) != kind) continue;
                d.Value.Progress = Math.Min(c.goal, d.Value.Progress + amount);
                s.Peer.Send(61, d.Key, d.Value.Progress);
                if (d.Value.Progress < c.goal) continue;
                d.Value.Completed = 1;
                s.Peer.Send(63, d.Key);
                _social.DailyCompleted(s.Record.PlayerId, d.Key);
            }
        }

        /// <summary>What a challenge counts, read from its awards.json text: coins, skulls, win, top (3), kills or games.</summary>
        private static string ChallengeKind(ChallengeConfig c)
        {
            string t = ((c.text ?? "") + " " + (c.title ?? "")).ToLowerInvariant();
            if (t.Contains("coin")) return "coins";
            if (t.Contains("skull")) return "skulls";
            if (t.Contains("win") || t.Contains("first")) return "win";
            if (t.Contains("top")) return "top";
            if (t.Contains("game") || t.Contains("play") || t.Contains("match")) return "games";
            return "kills";
        }

        /// <summary>[55,{'c':coins},{'r':[PlayerScore best first]}] to each player; trophies, coins and games into the Store.</summary>
        private void End(GameMatch m, List<Action> after)
        {
            m.Enter(MatchPhase.Over);
            List<GameShip> ranked = m.Ships.OrderByDescending(s => s.Skulls).ThenByDescending(s => s.Kills).ThenBy(s => s.Deaths).ToList();
            List<GameShip> humans = ranked.Where(s => !s.Bot).ToList();
            int botBase = humans.Count == 0 ? 0 : (int)humans.Average(s => s.Record.Trophies);
            List<string> scores = new List<string>();
            for (int rank = 0; rank < ranked.Count; rank++)
            {
                GameShip s = ranked[rank];
                int earned = s.Skulls + TrophyPrizes[Math.Min(ranked.Count - 1 - rank, TrophyPrizes.Length - 1)];
                int total = botBase + earned;
                if (!s.Bot)
                {
                    PlayerRecord rec = s.Record;
                    int before = rec.Trophies;
                    rec.Trophies = total = before + earned;
                    rec.Coins += s.Coins;
                    rec.GamesPlayed++;
                    rec.Kills += s.Kills;
                    rec.Deaths += s.Deaths;
                    if (rank == 0) rec.Wins++;
                    Daily(s, "games", 1);
                    if (rank == 0) Daily(s, "win", 1);
                    if (rank < 3) Daily(s, "top", 1);
                    if (_store.Find(rec.PlayerId) == rec)
                        after.Add(() => { _social.MatchEnded(rec, before); _social.SetPlayerState(rec.PlayerId, 1); });
                }
                scores.Add("{'p':'" + s.PlayerId + "'|'u':'" + s.Name + "'|'s':" + s.Skulls + "|'k':" + s.Kills + "|'d':" + s.Deaths
                    + "|'t':" + total + "|'c':" + s.Coins + "|'o':0|'l':" + s.League + "}");
            }
            string results = "{'r':+" + string.Join("|", scores) + "*}";
            foreach (GameShip s in humans) s.Peer.Frame("[55,{'c':" + s.Record.Coins + "}," + results + "]");
        }

        private void Kick(GamePeer host, GameMatch m, int identity)
        {
            if (m == null || m.Host != host || (m.Phase != MatchPhase.Lobby && m.Phase != MatchPhase.Over)) return;
            GameShip target = m.Find(identity);
            if (target == null || target.Bot || target.Peer == host) return;
            m.Ships.Remove(target);
            target.Peer.Match = null;
            target.Peer.Send(28);
            m.SendAll(4, identity);
            m.SendAll(35, 4, target.Name);
        }

        /// <summary>The host is back in its lobby after a match ([67]): it has cleared its lists, so it gets every ship again.</summary>
        private void HostBack(GameMatch m, GamePeer host)
        {
            if (m.Phase == MatchPhase.Over) m.Enter(MatchPhase.Lobby);
            host.Send(host.Ship.Create(3));
            foreach (GameShip s in m.Ships.Where(s => s != host.Ship)) host.Send(s.Create(3));
        }

        /// <summary>[66,type,x,z] after an offer [65]: takes the coins and summons the event for everyone ([64]).</summary>
        private void AcceptOffer(GamePeer peer, GameMatch m, int eventType)
        {
            if (m == null || m.Phase != MatchPhase.Running || peer.OfferType == 0 || peer.OfferType != eventType) return;
            PlayerRecord rec = peer.Ship.Record;
            if (rec.Coins < peer.OfferCost) return;
            rec.Coins -= peer.OfferCost;
            peer.OfferType = 0;
            m.SendAll(64, eventType, m.Clock.ElapsedMilliseconds + 3000, 0, 1, peer.Identity);
        }

        /// <summary>A closed connection: it leaves its match with the bots it drove; a friend-game host closes the lobby ([31]).</summary>
        private void Leave(GamePeer peer, List<Action> after)
        {
            _peers.Remove(peer);
            peer.Close();
            GameMatch m = peer.Match;
            if (m == null) return;
            peer.Match = null;
            List<GameShip> gone = m.Ships.Where(s => s.Peer == peer).ToList();
            m.Ships.RemoveAll(s => s.Peer == peer);
            bool playing = m.Phase != MatchPhase.Lobby && m.Phase != MatchPhase.Over;
            if (m.Host == peer)
            {
                m.Host = null;
                m.SendAll(31);
                if (!playing) _matches.Remove(m);
            }
            if (playing || m.Phase == MatchPhase.Lobby)
            {
                foreach (GameShip s in gone) m.SendAll(4, s.Identity);
                if (m.GameType == 3 && m.Host != null) m.SendAll(35, 3, peer.Ship.Name);
            }
            if (!m.Peers.Any()) _matches.Remove(m);
            if (playing) after.Add(() => _social.SetPlayerState(peer.PlayerId, 1));
        }

        private static int Int(string[] parts, int i)
        {
            int v;
            return i < parts.Length && int.TryParse(parts[i].Trim().Trim('"'), out v) ? v : 0;
        }

        /// <summary>Text safe inside a frame: no quotes, commas, brackets or the JObject escapes.</summary>
        private static string Clean(string s, string empty)
        {
            string clean = new string((s ?? "").Where(ch => ",[]\"'|+*\\".IndexOf(ch) < 0).ToArray()).Trim();
            return clean.Length == 0 ? empty : clean;
        }
    }
}
