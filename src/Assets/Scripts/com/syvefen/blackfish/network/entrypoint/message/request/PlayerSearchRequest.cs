/*
 * Searches for players by name, with an optional numeric code.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class PlayerSearchRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "n")]
		public string Username;
		[JsonProperty(PropertyName = "t")]
		public int? UsernameCode;
		
		public PlayerSearchRequest(string username, int usernameCode) : base((int)SocialServerMessageId.PlayerSearch) {
			Username = username;
			// A code of zero or below leaves UsernameCode null, so "t" is dropped; e.g. passing 0
			// sends only "n".
			if(usernameCode > 0) {
				UsernameCode = usernameCode;
			}
		}
	}
}
