/*
 * Error payload holding a single timestamp under key "d", alongside the inherited message id and
 * error code.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.error {
	internal class AuthenticationBannedResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "d")]
		public long UntilTimestamp;
	}
}
