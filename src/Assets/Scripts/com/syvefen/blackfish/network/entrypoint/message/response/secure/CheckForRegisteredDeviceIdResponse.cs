/*
 * Returns a username under key "u" for the checked device id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure {
	internal class CheckForRegisteredDeviceIdResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "u")]
		public string Username;
	}
}
