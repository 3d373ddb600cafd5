/*
 * Delivers a game invite: the inviting player's id, plus session id and server address under the
 * keys InviteToGameRequest uses.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	internal class ReceiveGameInviteResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "p")]
        public string PlayerId;
        [JsonProperty(PropertyName = "s")]
        public int SessionId;
        [JsonProperty(PropertyName = "a")]
        public string ServerAddress;
	}
}
