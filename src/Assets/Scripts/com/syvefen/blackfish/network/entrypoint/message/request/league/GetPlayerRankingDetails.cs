/*
 * Requests ranking details for one player; the caller supplies the message id, and the player id
 * goes under key "p".
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.league {
    class GetPlayerRankingDetails : SocialServerRequest {
        [JsonProperty(PropertyName = "p")]
        public string PlayerId;

        public GetPlayerRankingDetails(int messageId, string playerId) : base(messageId) {
            PlayerId = playerId;
        }
    }
}
