/*
 * Asks to change the username, sending player id, auth token and new name under "p", "a" and "u",
 * with a SecureSocialServerMessageType id rather than a SocialServerMessageId.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class ChangeUsernameRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string PlayerId;
		[JsonProperty(PropertyName = "a")]
		public string AuthToken;
		[JsonProperty(PropertyName = "u")]
		public string NewUsername;

		public ChangeUsernameRequest(string playerId, string authToken, string newUsername) : base((int)SecureSocialServerMessageType.ChangeUsernameId) {
			PlayerId = playerId;
			AuthToken = authToken;
			NewUsername = newUsername;
		}
	}
}
