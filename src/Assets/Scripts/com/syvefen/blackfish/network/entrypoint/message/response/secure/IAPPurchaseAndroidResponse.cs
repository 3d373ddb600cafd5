/*
 * Returns the item id "x", a receipt string "e" and the new prestige value "n", the same layout as
 * IAPPurchaseIOSResponse.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure {
	internal class IAPPurchaseAndroidResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "x")]
		public int ItemId;
		[JsonProperty(PropertyName = "e")]
		public string Receipt;
		[JsonProperty(PropertyName = "n")]
		public int NewPrestige;
	}
}
