/*
 * Builds the authentication message from player id, auth token, client version, build number and
 * an optional push-token object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class AuthenticationRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string PlayerId;
		[JsonProperty(PropertyName = "a")]
		public string AuthToken;
		[JsonProperty(PropertyName = "v")]
		public string Version;
		[JsonProperty(PropertyName = "u")]
		public JObject PushToken;
		[JsonProperty(PropertyName = "b")]
		public int BuildNumber;

		public AuthenticationRequest(string playerId, string authToken, string version, string deviceId, string pushToken, int buildNumber) : base((int)SocialServerMessageId.Autentication) {
			PlayerId = playerId;
			AuthToken = authToken;
			Version = version;
			
			// With no push token, PushToken stays null and the base serializer drops key "u" from
			// the JSON.
			if(pushToken != null) {
				PushToken = new JObject();
				PushToken["t"] = pushToken;
				// The "p" platform flag is 0 on iOS and 1 on Android, and is left out on any other
				// platform.
				if(Application.platform == RuntimePlatform.IPhonePlayer) {
					PushToken["p"] = 0;
				} else if(Application.platform == RuntimePlatform.Android) {
					PushToken["p"] = 1;
				}
			}

			BuildNumber = buildNumber;
		}
	}
}
