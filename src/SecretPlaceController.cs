/*
 * Deactivates the camera locker while the player's collider touches this collider and reactivates
 * it otherwise, checking every frame.
 */
using UnityEngine;

public class SecretPlaceController : MonoBehaviour {
	public GameObject cameraLocker;

	private Collider2D coll;

	private void Start() {
		coll = GetComponent<Collider2D>();
	}

	private void Update() {
		if (cameraLocker != null) {
			cameraLocker.SetActive(!coll.IsTouching(CustomLibrary.Helpers.GetCharacter().GetComponent<Collider2D>()));
		}
	}
}
