/*
 * Returns the new account's player id, username with its numeric code, auth token and A/B test
 * key.
 */
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure {
	internal class RegisterResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "p")]
		public string playerId;
		[JsonProperty(PropertyName = "u")]
		public string username;
		[JsonProperty(PropertyName = "t")]
		public int usernameCode;
		[JsonProperty(PropertyName = "a")]
		public string authToken;
		[JsonProperty(PropertyName = "ab")]
		public string abTestKey;

		/// <summary>
		/// The auth token prints as "***" when present and as an empty string otherwise, so this
		/// output never shows its value.
		/// </summary>
		public override string ToString() {
			return "registered p: " + playerId +
				", Username: " + username +
				", UsernameCode: " + usernameCode +
				", authToken: " + (string.IsNullOrEmpty(authToken) ? string.Empty : "***");
		}
	}
}
