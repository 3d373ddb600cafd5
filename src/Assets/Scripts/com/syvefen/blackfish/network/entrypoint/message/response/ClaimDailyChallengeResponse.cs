/*
 * Returns soft and hard currency rewards plus the challenge id, which comes back as an int though
 * the request sends it as a string.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class ClaimDailyChallengeResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "s")]
		public int SoftCurrencyReward;
		[JsonProperty(PropertyName = "h")]
		public int HardCurrencyReward;
		[JsonProperty(PropertyName = "i")]
		public int DailyChallengeId;
	}
}
