/*
 * Component offering two actions: destroy its GameObject, or deactivate it.
 */
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.utils {
public class DestoryScript : MonoBehaviour {

	public void Destroy(){
				Destroy (gameObject);
		}

	public void HideSelf(){
		gameObject.SetActive(false);
	}

}
}
