/*
 * Reports finishing onboarding, sending the number of trophies won under key "r" with the
 * CompletedOnboarding message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class CompletedOnboardingRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "r")]
		public int TrophiesWon;

		public CompletedOnboardingRequest(int trophiesWon) : base((int)SocialServerMessageId.CompletedOnboarding) {
			TrophiesWon = trophiesWon;
		}
	}
}
