/*
 * Logs in with email and password under keys "e" and "w".
 */
using Newtonsoft.Json;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class LoginCredentialsRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "e")]
		public string Email;
		[JsonProperty(PropertyName = "w")]
		public string Password;

		public LoginCredentialsRequest(string email, string password) : base((int)SecureSocialServerMessageType.LogInId) {
			// A null or empty value leaves its field null, so the serializer omits that key rather
			// than sending an empty string.
			if(!string.IsNullOrEmpty(email)) {
				Email = email;
			}

			if(!string.IsNullOrEmpty(password)) {
				Password = password;
			}
		}
	}
}
