/*
 * Accepts a pending friend request by sending the friend's id under key "p" with the
 * AcceptFriendRequest message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class AcceptFriendRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string FriendId;
		
		public AcceptFriendRequest(string friendId) : base((int)SocialServerMessageId.AcceptFriendRequest) {
			FriendId = friendId;
		}
	}
}
