/*
 * Carries only a friend's id under key "f", rather than a full FriendData.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class FriendMinResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "f")]
		public string FriendId;

		public override string ToString () {
			return "friend id: " + FriendId;
		}
	}
}
