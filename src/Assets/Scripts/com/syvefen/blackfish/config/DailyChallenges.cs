/*
 * Maps the JSON key "challenges" onto a dictionary of award entries keyed by integer.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.config
{
    public class DailyChallenges
    {
        [JsonProperty(PropertyName = "challenges")]
        public Dictionary<int, AwardsProduct> DailyChallengesMap;
    }
}
