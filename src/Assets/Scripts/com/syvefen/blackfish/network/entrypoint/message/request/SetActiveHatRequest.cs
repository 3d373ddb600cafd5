/*
 * Selects the active hat by sending its id under key "h" with the SetHat message id.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class SetActiveHatRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "h")]
		public int HatId;
		
		public SetActiveHatRequest(int hatId) : base((int)SocialServerMessageId.SetHat) {
			HatId = hatId;
		}
	}
}
