/*
 * Delivers one friend's state as a FriendStateData object under key "f"; ToString prints that
 * friend's player id.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
    class FriendChangeOnlineState : SocialServerResponse {
        [JsonProperty(PropertyName = "f")]
        public FriendStateData FriendState;

        public override string ToString() {
            return "FriendChangeOnlineState: " + FriendState.PlayerId;
        }
    }
}
