/*
 * Claims an earn-coins entry by id under key "a"; the constructor always sets the nullable field,
 * so the key is sent.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class EarnCoinsRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "a")]
		public int? EarnCoinsId;

		public EarnCoinsRequest(int earnCoinId) : base((int)SocialServerMessageId.ClaimEarnCoins) {
			EarnCoinsId = earnCoinId;
		}
	}
}
