/*
 * Tracks whether a map pickup can be collected, and shows or hides its MeshRenderer to match.
 */
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.player {
	public class MapPickup : MonoBehaviour {
		public int HashId;
		public int IndexId;
		bool _pickupable;
		MeshRenderer _meshRenderer;

		public MapPickup () {
		}

		public void Awake () {
			_meshRenderer = GetComponent<MeshRenderer> ();
		}

		public void CalculateHashId () {
			// Pickups whose positions format to the same text get the same HashId.
			HashId = transform.position.ToString ().GetHashCode ();
		}

		public void SetPickupable () {
			_pickupable = true;
			Show ();
		}

		public bool Pickupable () {
			return _pickupable;
		}

		public void Pickup () {
			_pickupable = false;
			Hide ();
		}

		public void Show () {
			// Does nothing if Awake found no MeshRenderer or has not run yet.
			if (_meshRenderer) {
				_meshRenderer.enabled = true;
			}
		}

		public void Hide () {
			if (_meshRenderer) {
				_meshRenderer.enabled = false;
			}
		}
	}
}
