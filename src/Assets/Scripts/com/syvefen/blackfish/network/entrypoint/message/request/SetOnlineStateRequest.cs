/*
 * Sends the player's new online state, a PlayerState value, under key "s" with the SetPlayerState
 * message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class SetOnlineStateRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "s")]
		public PlayerState NewState;

		public SetOnlineStateRequest(PlayerState newState) : base((int)SocialServerMessageId.SetPlayerState) {
			NewState = newState;
		}
	}
}
