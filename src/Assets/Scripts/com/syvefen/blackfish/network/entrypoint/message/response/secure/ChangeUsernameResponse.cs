/*
 * Returns the username with its numeric code under "u" and "t", the same keys
 * AuthenticationResponse uses; ToString prints both.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure {
	internal class ChangeUsernameResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "u")]
		public string Username;
		[JsonProperty(PropertyName = "t")]
		public int UsernameCode;

		public override string ToString() {
			return "Username: " + Username +
				", UsernameCode: " + UsernameCode;
		}
	}
}
