// Stands in for the social server's player database: every account, its coins, items, friends and
// league points, kept in memory; plus the two config files (storeConfig.json, awards.json) read
// from the Config folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class DailyChallenge
    {
        public int Progress, Completed, Awarded;
    }

    public class PlayerRecord
    {
        public string PlayerId, Token, DeviceId, Username, Email, Password;
        public int NameCode;
        public int Coins;
        public int Trophies;
        /// <summary>The game's League enum value: Elite 0 .. Wood 5.</summary>
        public int League = 5;
        /// <summary>The same number as Trophies (the league rating).</summary>
        public int Rating { get { return Trophies; } set { Trophies = value; } }
        public int ActiveShip, ActiveHat;
        /// <summary>Item id (ship or hat) -> stored prestige (0-based).</summary>
        public Dictionary<int, int> OwnedPrestige = new Dictionary<int, int>();
        public Dictionary<int, long> OwnedSince = new Dictionary<int, long>();
        public int GamesPlayed, Wins, Kills, Deaths, Suicides;
        public bool Placed, HasRenamed, RatedApp;
        /// <summary>The last weekly league prizes not yet marked seen (91): {l, p, r}, sent as "fn" at login.</summary>
        public JObject LeagueRewards;
        public int VideosLeft = 5, VideosSeen;
        public List<int> EarnCoins = new List<int>();
        public int Tier1Buys, Tier2Buys, Tier3Buys, PrestigeBuys;
        public int PushA = 1, PushB = 1, PushC = 1;
        /// <summary>The device's push token from the last authentication ("u"."t"), null if none came.</summary>
        public string PushToken;
        public HashSet<string> Friends = new HashSet<string>();
        /// <summary>Player ids that asked to be this player's friend.</summary>
        public List<string> Requests = new List<string>();
        /// <summary>Daily challenge key -> progress; reset each day (Store.RefreshDaily).</summary>
        public Dictionary<int, DailyChallenge> Daily = new Dictionary<int, DailyChallenge>();
        public string DailyDay;
        /// <summary>1 online, 2 playing, 3 offline.</summary>
        public int State = 3;
        public long LastOnline;
        public long BannedUntilMs;
    }

    public class ItemConfig
    {
        public string title;
        public int tier, minBuild;
        public bool weeklyPrice, preOwned;
    }

    public class ChallengeConfig
    {
        public string title, text;
        public int goal, softCurrencyReward;
    }

    public class Store
    {
        public readonly object Lock = new object();
        public readonly Dictionary<string, PlayerRecord> Players = new Dictionary<string, PlayerRecord>();
        public SortedDictionary<int, ItemConfig> Ships = new SortedDictionary<int, ItemConfig>();
        public SortedDictionary<int, ItemConfig> Hats = new SortedDictionary<int, ItemConfig>();
        public SortedDictionary<int, ChallengeConfig> Challenges = new SortedDictionary<int, ChallengeConfig>();
        /// <summary>League -> trophies needed to leave it upward (awards.json leagueThresholds[k][0]).</summary>
        public Dictionary<int, int> Thresholds = new Dictionary<int, int>();
        /// <summary>League -> prize tiers (awards.json leaguePrizes), each a JSON array of LeaguePrize.</summary>
        public Dictionary<int, JArray> LeaguePrizes = new Dictionary<int, JArray>();
        public int StartCoins = 200;
        private readonly Random _random = new Random();

        public Store() : this(Path.Combine(AppContext.BaseDirectory, "Config")) { }

        public Store(string configFolder)
        {
            JObject store = ReadJson(Path.Combine(configFolder, "storeConfig.json"));
            if (store != null)
            {
                Ships = ReadItems(store["ships"]);
                Hats = ReadItems(store["hats"]);
            }
            JObject awards = ReadJson(Path.Combine(configFolder, "awards.json"));
            if (awards == null) return;
            JObject map = awards.SelectToken("dailyChallenges.challenges") as JObject;
            if (map != null)
                foreach (JProperty c in map.Properties())
                    Challenges[int.Parse(c.Name)] = c.Value.ToObject<ChallengeConfig>();
            JObject thresholds = awards["leagueThresholds"] as JObject;
            if (thresholds != null)
                foreach (JProperty t in thresholds.Properties())
                    if (t.Value is JArray a && a.Count > 0) Thresholds[int.Parse(t.Name)] = (int)a[0];
            JObject prizes = awards["leaguePrizes"] as JObject;
            if (prizes != null)
                foreach (JProperty t in prizes.Properties())
                    if (t.Value is JArray a) LeaguePrizes[int.Parse(t.Name)] = a;
        }

        private static JObject ReadJson(string path)
        {
            if (!File.Exists(path))
            {
                Console.WriteLine("store: no " + path);
                return null;
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        private static SortedDictionary<int, ItemConfig> ReadItems(JToken token)
        {
            SortedDictionary<int, ItemConfig> items = new SortedDictionary<int, ItemConfig>();
            if (token is JObject o)
                foreach (JProperty p in o.Properties())
                    items[int.Parse(p.Name)] = p.Value.ToObject<ItemConfig>();
            return items;
        }

        public static long NowMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public PlayerRecord Find(string playerId)
        {
            PlayerRecord p;
            return playerId != null && Players.TryGetValue(playerId, out p) ? p : null;
        }

        public PlayerRecord FindByDevice(string deviceId)
        {
            return string.IsNullOrEmpty(deviceId) ? null : Players.Values.LastOrDefault(p => p.DeviceId == deviceId);
        }

        public PlayerRecord FindByEmail(string email)
        {
            return string.IsNullOrEmpty(email) ? null
                : Players.Values.FirstOrDefault(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A free name code (1..9999) for this name.</summary>
        public int NewNameCode(string username)
        {
            int code;
            do code = _random.Next(1, 10000);
            while (Players.Values.Any(p => p.NameCode == code && string.Equals(p.Username, username, StringComparison.OrdinalIgnoreCase)));
            return code;
        }

        /// <summary>A new account owning the pre-owned items, the first ship for sale and the first hat, with some coins.</summary>
        public PlayerRecord Register(string username, string deviceId)
        {
            PlayerRecord p = new PlayerRecord
            {
                PlayerId = Guid.NewGuid().ToString("N").Substring(0, 24),
                Token = Guid.NewGuid().ToString("N"),
                DeviceId = deviceId,
                Username = username,
                NameCode = NewNameCode(username),
                Coins = StartCoins,
                LastOnline = NowMs()
            };
            foreach (KeyValuePair<int, ItemConfig> s in Ships.Where(s => s.Value.preOwned)) Give(p, s.Key);
            foreach (KeyValuePair<int, ItemConfig> h in Hats.Where(h => h.Value.preOwned)) Give(p, h.Key);
            int first = Ships.Keys.Where(id => id > 1000 && !Ships[id].weeklyPrice && id != 1016).DefaultIfEmpty(0).First();
            if (first > 0) Give(p, first);
            if (Hats.Count > 0) Give(p, Hats.Keys.First());
            p.ActiveShip = first > 0 ? first : Ships.Keys.DefaultIfEmpty(1000).First();
            Players[p.PlayerId] = p;
            RefreshDaily(p);
            return p;
        }

        /// <summary>Adds the item with prestige 0, or raises its prestige by one if already owned.</summary>
        public int Give(PlayerRecord p, int itemId)
        {
            int prestige;
            if (p.OwnedPrestige.TryGetValue(itemId, out prestige)) prestige++;
            else p.OwnedSince[itemId] = NowMs();
            p.OwnedPrestige[itemId] = prestige;
            return prestige;
        }

        /// <summary>The three daily challenges of today (by date, from awards.json).</summary>
        public List<int> TodaysChallenges()
        {
            List<int> keys = Challenges.Keys.Where(k => k > 0).ToList();
            if (keys.Count <= 3) return keys;
            int day = (int)(DateTime.UtcNow - DateTime.UnixEpoch).TotalDays;
            return Enumerable.Range(0, 3).Select(i => keys[(day * 3 + i) % keys.Count]).ToList();
        }

        /// <summary>Gives the player today's challenges (and videos) when the day has changed.</summary>
        public void RefreshDaily(PlayerRecord p)
        {
            string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (p.DailyDay == today) return;
            p.DailyDay = today;
            p.VideosLeft = 5;
            p.Daily = TodaysChallenges().ToDictionary(k => k, k => new DailyChallenge());
        }

        /// <summary>The league a trophy count belongs to, from the thresholds (Wood 5 .. Diamond 1; Elite 0 is never reached by points).</summary>
        public int LeagueFor(int trophies)
        {
            int league = 5;
            while (league > 1 && Thresholds.ContainsKey(league) && trophies >= Thresholds[league]) league--;
            return league;
        }
    }
}
