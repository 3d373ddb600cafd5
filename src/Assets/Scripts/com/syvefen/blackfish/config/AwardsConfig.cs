/*
 * Daily-challenge and league settings read once from the JSON resource "Config/awards" into a
 * single lazily created instance. Newtonsoft maps each JSON section onto a field through its
 * JsonProperty name. Challenge lookups return fixed fallbacks for unknown keys. The league prize
 * and decay lookups index their dictionaries directly instead.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.config
{
    class AwardsConfig
    {
        private static AwardsConfig singletonInstance;

        /// <summary>
        /// Private, but still filled during deserialization because Newtonsoft honours JsonProperty
        /// on non-public members.
        /// </summary>
        [JsonProperty(PropertyName = "dailyChallenges")]
        private DailyChallenges _dailyChallenges;

        [JsonProperty(PropertyName = "leagueThresholds")]
        public Dictionary<int, List<int>> leagueThresholds;

        [JsonProperty(PropertyName = "leaguePrizes")]
        public Dictionary<int, List<List<LeaguePrize>>> leaguePrizes;

        [JsonProperty(PropertyName = "leagueDecay")] 
        public Dictionary<int, int> leagueDecay;

        public static AwardsConfig Singleton()
        {
            if (singletonInstance == null)
            {
                // Resources.Load returns null when the asset is missing, and reading .text would
                // then throw. If deserialization returns null, the instance stays null and the
                // next call tries again.
                var jsonAsset = Resources.Load<TextAsset>("Config/awards");
                singletonInstance = JsonConvert.DeserializeObject<AwardsConfig>(jsonAsset.text);
            }
            return singletonInstance;
        }

        /// <summary>
        /// The four award getters share one pattern: they look up the key in DailyChallengesMap and
        /// otherwise return a fallback of "Not found", "Daily", or 0.
        /// </summary>
        public string GetAwardDescription(int key)
        {
            if (_dailyChallenges.DailyChallengesMap.ContainsKey(key))
            {
                return _dailyChallenges.DailyChallengesMap[key].text;
            }
            return "Not found";
        }

        public string GetAwardTitle(int key)
        {
            if (_dailyChallenges.DailyChallengesMap.ContainsKey(key))
            {
                return _dailyChallenges.DailyChallengesMap[key].title;
            }
            return "Daily";
        }

        public int GetAwardSoftCurrencyPrize(int key)
        {
            if (_dailyChallenges.DailyChallengesMap.ContainsKey(key))
            {
                return _dailyChallenges.DailyChallengesMap[key].softCurrencyReward;
            }
            return 0;
        }


        public int GetAwardGoal(int key)
        {
            if (_dailyChallenges.DailyChallengesMap.ContainsKey(key))
            {
                return _dailyChallenges.DailyChallengesMap[key].goal;
            }

            return 0;
        }

        /// <summary>
        /// Both threshold getters return the first entry of a league's list, or 0 when the key is
        /// absent. This one uses the league's own int value, and the next uses value plus one; for
        /// league value 2, that means keys 2 and 3.
        /// </summary>
        public int GetNextLeagueRatingRequired(League currentLeague)
        {
            var key = (int) currentLeague;
            if (leagueThresholds.ContainsKey(key))
            {
                var thresholds = leagueThresholds[key];
                return thresholds[0];
            }
            return 0;
        }

        public int GetCurrentLeagueRatingRequired(League currentLeague)
        {
            var key = ((int)currentLeague) + 1;
            if (leagueThresholds.ContainsKey(key))
            {
                var thresholds = leagueThresholds[key];
                return thresholds[0];
            }
            return 0;
        }

        /// <summary>
        /// No ContainsKey guard here or in GetLeagueDecay, so a league missing from the JSON throws
        /// KeyNotFoundException.
        /// </summary>
        public List<List<LeaguePrize>> GetLeaguePrizes(League league)
        {
            var key = (int)league;
            var prizes = leaguePrizes[key];
            return prizes;
        }

        public int GetLeagueDecay(League league)
        {
            var key = (int)league;
            return leagueDecay[key];
        }
    }
}
