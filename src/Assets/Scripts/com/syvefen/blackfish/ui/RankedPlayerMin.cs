/*
 * Short form of a ranked player, read from JSON through the JsonProperty keys; ListEntryObject
 * carries no JsonProperty key.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
    using Newtonsoft.Json;
    using System;
    using UnityEngine;

    public class RankedPlayerMin
    {
        [JsonProperty(PropertyName = "fh")]
        public LeagueState LeagueState;
        [JsonProperty(PropertyName = "_id")]
        public string PlayerId;
        [JsonProperty(PropertyName = "u")]
        public string Username;
        [JsonProperty(PropertyName = "t")]
        public int UsernameCode;
        [JsonProperty(PropertyName = "r")]
        public int Rating;

        public GameObject ListEntryObject;

        /// <summary>
        /// Copies the id, name, code and rating from a full RankedPlayer, leaving LeagueState and
        /// ListEntryObject at their defaults.
        /// </summary>
        public static RankedPlayerMin Convert(RankedPlayer rankedPlayer)
        {
            return new RankedPlayerMin()
            {
                PlayerId = rankedPlayer.PlayerIdString,
                Username = rankedPlayer.Username,
                UsernameCode = rankedPlayer.UsernameCode,
                Rating = rankedPlayer.Rating,
            };
        }
    }
}
