/*
 * Returns the player id and auth token from a credentials login, under keys "p" and "a".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure {
	internal class LogInCredentialsResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "p")]
		public string playerId;
		[JsonProperty(PropertyName = "a")]
		public string authToken;
	}
}
