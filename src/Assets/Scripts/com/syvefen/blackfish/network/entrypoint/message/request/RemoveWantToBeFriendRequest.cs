/*
 * Removes a pending friend request for the id under key "p"; it uses the RemoveFriendRequest
 * message id, not RemoveFriend.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class RemoveWantToBeFriendRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string FriendId;

		public RemoveWantToBeFriendRequest(string friendId) : base((int)SocialServerMessageId.RemoveFriendRequest) {
			FriendId = friendId;
		}
	}
}
