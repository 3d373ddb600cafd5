/*
 * League reward payload, also embedded in AuthenticationResponse under "fn"; it extends
 * SocialServerMessage, so it has a message id but no error code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
    public class LeagueRewardMessage : SocialServerMessage {
        [JsonProperty(PropertyName = "l")]
        public LeagueState LeagueState;
        [JsonProperty(PropertyName = "p")]
        public List<LeaguePrize> Prizes;
        [JsonProperty(PropertyName = "r")]
        public int Rating;

    }


}
