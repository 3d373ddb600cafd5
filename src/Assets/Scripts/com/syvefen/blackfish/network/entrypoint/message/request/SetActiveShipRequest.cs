/*
 * Selects the active ship by id under key "s"; SetActiveShipResponse returns the ship under the
 * same key.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request {
	internal class SetActiveShipRequest : SocialServerRequest {
		[JsonProperty(PropertyName = "s")]
		public int ShipId;

		public SetActiveShipRequest(int shipId) : base((int)SocialServerMessageId.SetActiveShip) {
			ShipId = shipId;
		}
	}
}
