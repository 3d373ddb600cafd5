/*
 * Returns the earn-coins id under "i" and its reward amount under "s".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	internal class EarnCoinsResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "i")]
		public int EarnCoinsId;
		[JsonProperty(PropertyName = "s")]
		public int Reward;
	}
}
