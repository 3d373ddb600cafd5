/*
 * Returns one ranked player's full details under key "p", using the RankedPlayer type from the ui
 * namespace.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.league {
    class LeagueDetailsResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "p")]
        public RankedPlayer RankedPlayerDetails;
    }
}
