/*
 * Carries a full FriendData object under key "f", unlike FriendMinResponse, which sends only the
 * id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class FriendResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "f")]
		public FriendData Friend;

		public override string ToString () {
			return "friend id: " + Friend;
		}
	}
}
