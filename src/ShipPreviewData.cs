/*
 * Holds a player id string on the game object it is attached to.
 */
using UnityEngine;

public class ShipPreviewData : MonoBehaviour {

	public string PlayerId;

}
