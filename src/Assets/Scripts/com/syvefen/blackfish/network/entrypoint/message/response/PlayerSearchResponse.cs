/*
 * Returns the search matches as a list of FriendData under key "f".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class PlayerSearchResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "f")]
        public List<FriendData> SearchMatches;

        public override string ToString() {
			return "search matches: " + SearchMatches;
		}
	}
}
