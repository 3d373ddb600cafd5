/*
 * Asks to remove the friend whose id is sent under key "p", with the RemoveFriend message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class RemoveFriendRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string FriendId;

		public RemoveFriendRequest(string friendId) : base((int)SocialServerMessageId.RemoveFriend) {
			FriendId = friendId;
		}
	}
}
