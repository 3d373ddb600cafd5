/*
 * Carries a ship id, a prestige value and a soft-currency amount under "s", "p" and "c"; ToString
 * prints all three.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	internal class BuyLotteryResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "s")]
		public int shipId;
		[JsonProperty(PropertyName = "p")]
		public int prestige;
		[JsonProperty(PropertyName = "c")]
		public int softCurrency;

		public override string ToString() {
			return "shipId: " + shipId + ", prestige: " + prestige + ", softcurrency: " + softCurrency;
		}
	}
}
