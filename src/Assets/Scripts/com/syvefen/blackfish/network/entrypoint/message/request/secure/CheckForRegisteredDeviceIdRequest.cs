/*
 * Sends a device id under key "d" with the CheckForRegisteredDeviceId secure message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class CheckForRegisteredDeviceIdRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "d")]
		public string DeviceId;

		public CheckForRegisteredDeviceIdRequest(string deviceId) : base((int)SecureSocialServerMessageType.CheckForRegisteredDeviceId) {
			DeviceId = deviceId;
		}
	}
}
