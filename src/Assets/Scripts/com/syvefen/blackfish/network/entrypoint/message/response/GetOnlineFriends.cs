/*
 * Lists friend states as FriendStateData entries under key "f"; ToString reports only the list's
 * count, not its entries.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
    class GetOnlineFriends : SocialServerResponse {
        [JsonProperty(PropertyName = "f")]
        public List<FriendStateData> FriendStates;

        public override string ToString() {
            return "number of friend states: " + FriendStates.Count;
        }
    }
}
