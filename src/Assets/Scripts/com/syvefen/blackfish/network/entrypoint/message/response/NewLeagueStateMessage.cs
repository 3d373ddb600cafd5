/*
 * Announces a player's new league standing: player id, new rating, league state, the state change
 * and promotion prizes. Like LeagueRewardMessage, it has no error code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
    class NewLeagueStateMessage : SocialServerMessage {
        [JsonProperty(PropertyName = "p")]
        public string PlayerId;
        [JsonProperty(PropertyName = "r")]
        public int NewRating;
        [JsonProperty(PropertyName = "l")]
        public LeagueState LeagueState;
        [JsonProperty(PropertyName = "c")]
        public LeagueStateChange StateChange;
        [JsonProperty(PropertyName = "z")]
        public List<LeaguePrize> LeaguePromotionPrizes;
    }
}
