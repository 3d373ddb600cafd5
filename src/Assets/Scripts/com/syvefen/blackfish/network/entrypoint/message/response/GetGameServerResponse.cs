/*
 * Gives a game server as a host address "a" and a port "p"; ToString prints both, labelled with
 * their wire keys.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class GetGameServerResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "a")]
		public string address;
        [JsonProperty(PropertyName = "p")]
		public int port;

		public override string ToString () {
			return "a: " + address +
				", p: " + port;
		}
	}
}
