/*
 * Reports the hard and soft currency awarded, under keys "h" and "s".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class SeenVideoResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "h")]
		public int awardedHardCurrency;
		[JsonProperty(PropertyName = "s")]
		public int awardedSoftCurrency;
	}
}
