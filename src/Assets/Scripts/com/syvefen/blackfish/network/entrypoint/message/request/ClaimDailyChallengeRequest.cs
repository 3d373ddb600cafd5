/*
 * Claims a daily challenge; the int id is turned into its decimal string, so 7 is sent as "a":"7".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class ClaimDailyChallengeRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "a")]
		public string DailyChallengeId;

		public ClaimDailyChallengeRequest(int dailyChallengeId) : base((int)SocialServerMessageId.ClaimDailyChallenge) {
			DailyChallengeId = string.Empty + dailyChallengeId;
		}
	}
}
