/*
 * Updates three push-notification settings, each an int under "sa", "sb" and "sc", the same keys
 * AuthenticationResponse uses to report them.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class SetPushNotificationSettingsRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "sa")]
		public int GameInvites;
		[JsonProperty(PropertyName = "sb")]
		public int FriendRequests;
		[JsonProperty(PropertyName = "sc")]
		public int Updates;

		public SetPushNotificationSettingsRequest(int gameInvites, int friendRequests, int updates) : base((int)SocialServerMessageId.UpdatePushSettings) {
			GameInvites = gameInvites;
			FriendRequests = friendRequests;
			Updates = updates;
		}
	}
}
