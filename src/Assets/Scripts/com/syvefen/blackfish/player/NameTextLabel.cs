/*
 * Keeps the text mesh on the second child facing the same way as the main camera every frame, and
 * lets callers set its text, size and colour.
 */
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.player {
	public class NameTextLabel : MonoBehaviour {

		private TextMesh _textMesh;

		public void Awake() {
			_textMesh = transform.GetChild(1).GetComponent<TextMesh>();
		}

		public void Start() {

		}
	
		public void Update() {
			if (_textMesh) {
				Camera camera = Camera.main;
				// camera.rotation * -Vector3.back is the camera's forward direction, so the text
				// looks along the camera's view with the camera's up.
				_textMesh.transform.LookAt(_textMesh.transform.position + camera.transform.rotation
					* -Vector3.back, camera.transform.rotation * Vector3.up);
			} 
		}

		public void SetText(string newText, int fontSize, Color fontColor) {
			_textMesh.text = newText;
			_textMesh.fontSize = fontSize;
			_textMesh.color = fontColor;
		}
	}
}
