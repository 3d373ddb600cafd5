/*
 * Holds a version number, a supported version and checksums for config and map data, under keys
 * "v", "s", "c" and "p". ToString labels each value with its wire key, so its output lines up with
 * the raw JSON.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
    class ChallengeResponse : SocialServerResponse {
        [JsonProperty(PropertyName = "v")]
        public int version;
        [JsonProperty(PropertyName = "s")]
        public int supportedVersion;
        [JsonProperty(PropertyName = "c")]
        public string configChecksum;
        [JsonProperty(PropertyName = "p")]
        public string mapChecksum;
        
        public override string ToString() {
            return "v: " + version + ", s: " + supportedVersion + ", c: " + configChecksum + ", p: " + mapChecksum;
        }
    }
}
