/*
 * Sends a friend request for the id under key "p", plus the ManuallyAdded flag under "s", which as
 * a bool is sent even when false.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class FriendRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "p")]
		public string FriendId;
		[JsonProperty(PropertyName = "s")]
		public bool ManuallyAdded;
		
		public FriendRequest(string friendId, bool manuallyAdded) : base((int)SocialServerMessageId.FriendRequest) {
			FriendId = friendId;
			ManuallyAdded = manuallyAdded;
		}
	}
}
