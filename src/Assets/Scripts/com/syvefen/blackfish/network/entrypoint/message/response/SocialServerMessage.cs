/*
 * Root of the incoming messages, each carrying its message id under key "m".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	public class SocialServerMessage {
		[JsonProperty(PropertyName = "m")]
		public int MessageId;
	}
}
