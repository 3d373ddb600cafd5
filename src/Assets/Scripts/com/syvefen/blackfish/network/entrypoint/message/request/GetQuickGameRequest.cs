/*
 * Takes its message id from the caller, so one class serves several request types; zone "z"
 * defaults to 1.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class GetQuickGameRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "z")]
		public int Zone = 1;

		public GetQuickGameRequest(int messageType) : base(messageType) { }
	}
}
