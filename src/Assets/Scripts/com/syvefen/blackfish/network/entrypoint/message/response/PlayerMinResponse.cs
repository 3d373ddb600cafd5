/*
 * Carries only a player id under key "p"; ToString prints it.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class PlayerMinResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "p")]
		public string PlayerId;

		public override string ToString () {
			return "PlayerId: " + PlayerId;
		}
	}
}
