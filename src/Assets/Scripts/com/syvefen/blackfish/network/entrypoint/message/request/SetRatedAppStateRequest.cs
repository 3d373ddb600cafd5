/*
 * Records the player's rate-app state, a RateAppState value, under key "a" with the
 * SetRatedAppState message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class SetRatedAppStateRequest : SocialServerRequest {
    [JsonProperty(PropertyName = "a")]
		public RateAppState State;

		public SetRatedAppStateRequest(RateAppState state) : base((int)SocialServerMessageId.SetRatedAppState) {
			State = state;
		}
    }
}
