/*
 * Adds an error code under key "r" to the inherited message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	public class SocialServerResponse : SocialServerMessage {
		[JsonProperty(PropertyName = "r")]
		public int ErrorCode;
	}
}
