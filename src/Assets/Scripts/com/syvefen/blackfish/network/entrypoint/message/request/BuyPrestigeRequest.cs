/*
 * Sends a ship id under key "s" with the literal message id 100.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class BuyPrestigeRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "s")]
		public int ShipId;

		public BuyPrestigeRequest(int shipId) : base(100) {
			ShipId = shipId;
		}
	}
}
