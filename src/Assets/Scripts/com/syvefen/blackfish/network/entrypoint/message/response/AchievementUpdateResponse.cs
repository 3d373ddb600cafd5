/*
 * Reports progress on one achievement: its type "t", id "i" and reached stage "s", all ints.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	internal class AchievementUpdateResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "t")]
		public int AchievementType;
		[JsonProperty(PropertyName = "i")]
		public int AchievementId;
		[JsonProperty(PropertyName = "s")]
		public int Stage;
	}
}
