/*
 * Submits an Android in-app purchase with player id, auth token, store signature, receipt and the
 * bought item id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure {
	internal class IAPPurchaseAndroidRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string PlayerId;
		[JsonProperty(PropertyName = "a")]
		public string AuthToken;
		[JsonProperty(PropertyName = "e")]
		public string Signature;
		[JsonProperty(PropertyName = "r")]
		public string Receipt;
		[JsonProperty(PropertyName = "x")]
		public int ItemId;

		/// <summary>
		/// Uses the literal message id 12; IAPPurchaseIOSRequest differs by using id 10 and having
		/// no signature field.
		/// </summary>
		public IAPPurchaseAndroidRequest(string playerId, string authToken, string signature, string receipt, int itemId) : base(12) {
			PlayerId = playerId;
			AuthToken = authToken;
			Signature = signature;
			Receipt = receipt;
			ItemId = itemId;
		}
	}
}
