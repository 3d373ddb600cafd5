/*
 * Base for the request classes here: it stores the message id under "m" and serializes the derived
 * object to compact JSON.
 */
using Newtonsoft.Json;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class SocialServerRequest {
		[JsonProperty(PropertyName = "m")]
		public int Type;

		public SocialServerRequest(int messageType) {
			Type = messageType;
		}
		/// <summary>
		/// Ignoring nulls lets subclasses omit optional fields by leaving them null; for example,
		/// PlayerSearchRequest omits "t" this way.
		/// </summary>
		private static JsonSerializerSettings _settings = new JsonSerializerSettings {
			NullValueHandling = NullValueHandling.Ignore
		};

		public string Serialize() {
			return JsonConvert.SerializeObject(this, Formatting.None, _settings);
		}
	}
}
