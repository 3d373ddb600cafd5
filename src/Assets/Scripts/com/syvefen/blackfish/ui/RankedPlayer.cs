/*
 * Holds one ranked player's statistics and active ship, hat and prestige values as read from JSON,
 * with Newtonsoft mapping each field from the short key in its JsonProperty attribute.
 * RankedPlayerMin.Convert carries over only Username, UsernameCode, Rating and PlayerIdString.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
    using Newtonsoft.Json;

    public class RankedPlayer
    {
        [JsonProperty(PropertyName = "u")]
        public string Username;
        [JsonProperty(PropertyName = "t")]
        public int UsernameCode;
        [JsonProperty(PropertyName = "r")]
        public int Rating;
        [JsonProperty(PropertyName = "ae")]
        public int NumberOfGames;
        [JsonProperty(PropertyName = "wr")]
        public float WinRate;
        [JsonProperty(PropertyName = "z")]
        public int Kills;
        [JsonProperty(PropertyName = "aa")]
        public int Deaths;
        [JsonProperty(PropertyName = "ab")]
        public int Suicides;
        /// <summary>
        /// Copied into RankedPlayerMin.PlayerId, which is itself read from the "_id" key.
        /// </summary>
        [JsonProperty(PropertyName = "i")]
        public string PlayerIdString;
        [JsonProperty(PropertyName = "ca")]
        public int ActiveShipId;
        [JsonProperty(PropertyName = "cb")]
        public int NumberOfShips;
        [JsonProperty(PropertyName = "cc")]
        public int HighestPrestige;
        [JsonProperty(PropertyName = "cd")]
        public int ActiveShipPrestige;
        [JsonProperty(PropertyName = "ce")]
        public int ActiveHatId;
    }
}
