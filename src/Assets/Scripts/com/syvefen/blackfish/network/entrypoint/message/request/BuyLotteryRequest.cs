/*
 * Sends the chosen lottery tier under key "t" with the literal message id 98.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class BuyLotteryRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "t")]
		public int Tier;

		public BuyLotteryRequest(int tier) : base(98) {
			Tier = tier;
		}
	}
}
