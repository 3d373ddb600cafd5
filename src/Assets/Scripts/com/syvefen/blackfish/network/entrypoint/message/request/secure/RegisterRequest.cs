/*
 * Registers a new account, sending the username with device id, language, architecture, model,
 * platform and client version, each as a string under a one-letter key. Any argument passed as
 * null is dropped from the JSON by the base serializer settings. RegisterResponse answers with
 * player id, username code, auth token and A/B test key.
 */
using Newtonsoft.Json;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class RegisterRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "u")]
		public string Username;
		[JsonProperty(PropertyName = "d")]
		public string DeviceId;
		[JsonProperty(PropertyName = "l")]
		public string Language;
		[JsonProperty(PropertyName = "a")]
		public string Architecture;
		[JsonProperty(PropertyName = "i")]
		public string Model;
		[JsonProperty(PropertyName = "p")]
		public string Platform;
		[JsonProperty(PropertyName = "v")]
		public string Version;

		public RegisterRequest(string username, string deviceId, string language, string architecture, string model, string platform, string version) : base((int)SecureSocialServerMessageType.RegisterId) {
			Username = username;
			DeviceId = deviceId;
			Language = language;
			Architecture = architecture;
			Model = model;
			Platform = platform;
			Version = version;
		}
	}
}
