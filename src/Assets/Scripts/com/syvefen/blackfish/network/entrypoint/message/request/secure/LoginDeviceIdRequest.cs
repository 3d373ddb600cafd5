/*
 * Logs in by device id alone, sending it under key "d" with the LogInDeviceId message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class LoginDeviceIdRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "d")]
		public string DeviceId;

		public LoginDeviceIdRequest(string deviceId) : base((int)SecureSocialServerMessageType.LogInDeviceId) {
			DeviceId = deviceId;
		}
	}
}
