/*
 * Submits an iOS in-app purchase: player id, auth token, receipt and item id, keyed "p", "a", "r"
 * and "x".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class IAPPurchaseIOSRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string PlayerId;
		[JsonProperty(PropertyName = "a")]
		public string AuthToken;
		[JsonProperty(PropertyName = "r")]
		public string Receipt;
		[JsonProperty(PropertyName = "x")]
		public int ItemId;

		/// <summary>
		/// Sent with the literal message id 10; IAPPurchaseIOSResponse returns item id, receipt and
		/// new prestige.
		/// </summary>
		public IAPPurchaseIOSRequest(string playerId, string authToken, string receipt, int itemId) : base(10) {
			PlayerId = playerId;
			AuthToken = authToken;
			Receipt = receipt;
			ItemId = itemId;
		}
	}
}
