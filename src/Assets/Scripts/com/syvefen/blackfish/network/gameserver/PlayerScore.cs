using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver
{
    /// <summary>
    /// One player's result in the game server's game-over message (the "r" list). boatId,
    /// prestige and HatId are filled in on the client from the matching Client.
    /// </summary>
    public class PlayerScore
    {
        [JsonProperty(PropertyName = "p")]
        public string PlayerId;
        [JsonProperty(PropertyName = "u")]
        public string Username;
        [JsonProperty(PropertyName = "s")]
        public int Skulls;
        [JsonProperty(PropertyName = "k")]
        public int Kills;
        [JsonProperty(PropertyName = "d")]
        public int Deaths;
        [JsonProperty(PropertyName = "t")]
        public int TotalTrophies;
        [JsonProperty(PropertyName = "c")]
        public int Coins;
        [JsonProperty(PropertyName = "o")]
        public int Overtime;
        [JsonProperty(PropertyName = "l")]
        public int leaguePlacement;
        [JsonProperty(PropertyName = "b")]
        public int boatId;
        [JsonProperty(PropertyName = "e")]
        public int prestige;
        [JsonProperty(PropertyName = "h")]
        public int HatId;
    }
}
