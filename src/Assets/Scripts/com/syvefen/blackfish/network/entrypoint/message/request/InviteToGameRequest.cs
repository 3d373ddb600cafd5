/*
 * Invites a friend into a game session, sending friend id, game server address and session id;
 * ReceiveGameInviteResponse uses the same "a" and "s" keys for the server address and session id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class InviteToGameRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "f")]
		public string FriendId;
		[JsonProperty(PropertyName = "a")]
		public string ServerAddress;
		[JsonProperty(PropertyName = "s")]
		public long SessionId;

		public InviteToGameRequest(string friendId, string serverAddress, long sessionId) : base((int)SocialServerMessageId.InviteFriend) {
			FriendId = friendId;
			ServerAddress = serverAddress;
			SessionId = sessionId;
		}
	}
}
