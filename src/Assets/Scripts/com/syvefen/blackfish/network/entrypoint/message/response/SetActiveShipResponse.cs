/*
 * Returns the new active ship's id under key "s", the key SetActiveShipRequest also uses.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response {
	class SetActiveShipResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "s")]
		public int newActiveShip;

		public override string ToString() {
			return "newActiveShip: " + newActiveShip;
		}
	}
}
