/*
 * Returns the item id "x", a receipt "e" and the new prestige value "n", the same layout as the
 * Android reply.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure {
	internal class IAPPurchaseIOSResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "x")]
		public int ItemId;
		[JsonProperty(PropertyName = "e")]
		public string Receipt;
		[JsonProperty(PropertyName = "n")]
		public int NewPrestige;
	}
}
