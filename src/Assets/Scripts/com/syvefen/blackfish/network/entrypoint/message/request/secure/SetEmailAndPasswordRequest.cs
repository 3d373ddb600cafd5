/*
 * Sets the account's email and password, sending player id and auth token with the
 * ChangeEmailAndPasswordId secure message id.
 */
using Newtonsoft.Json;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class SetEmailAndPasswordRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string PlayerId;
		[JsonProperty(PropertyName = "a")]
		public string AuthToken;
		[JsonProperty(PropertyName = "e")]
		public string Email;
		[JsonProperty(PropertyName = "w")]
		public string Password;

		public SetEmailAndPasswordRequest(string playerId, string authToken, string email, string password) : base((int)SecureSocialServerMessageType.ChangeEmailAndPasswordId) {
			PlayerId = playerId;
			AuthToken = authToken;
			// A null or empty email or password stays null and is omitted, so the JSON may carry
			// only one of the two keys.
			if(!string.IsNullOrEmpty(email)) {
				Email = email;
			}

			if(!string.IsNullOrEmpty(password)) {
				Password = password;
			}
		}
	}
}
