/*
 * Describes a league view: a default selected player with full details, a list of players in the
 * shorter RankedPlayerMin form, the time remaining, the league state and whether demotion is
 * possible from this league.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.league {
	class LeagueResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "p")]
		public RankedPlayer DefaultSelection;
        [JsonProperty(PropertyName = "l")]
		public List<RankedPlayerMin> List;
        [JsonProperty(PropertyName = "t")]
		public long TimeRemaining;
        [JsonProperty(PropertyName = "s")]
		public LeagueState LeagueState;
        [JsonProperty(PropertyName = "d")]
		public bool CanBeDemotedFromThisLeague;
	}
}
