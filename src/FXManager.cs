/*
 * Pools visual effects: Start creates 30 copies of each prefab in fxItems under a child folder per
 * prefab, and InstantiateFX hands out the first inactive copy of the requested kind.
 */
using UnityEngine;

public class FXManager : MonoBehaviour {

	public GameObject[] fxItems;
	
	private GameObject[] _fxDir;

	private void Start() {
		// Folder order follows fxItems, so the FXIndex values cast to int by callers must match
		// the order in which prefabs are listed.
		_fxDir = new GameObject[fxItems.Length];
		var i = 0;
		foreach (var item in fxItems) {
			var dir = new GameObject(item.name + " pool");
			dir.transform.parent = transform;
			_fxDir[i] = dir;
			for (var j = 0; j < 30; j++) {
				var f = Instantiate(item);
				f.name = item.name + "_" + j;
				f.transform.parent = dir.transform;
			}
			i++;
		}
	}

	public GameObject InstantiateFX(int code, Vector3 pos, Transform follow = null, bool grounded = false,
		Quaternion rot = new Quaternion()) {
		// Returns null when every copy of that kind is active. Start must have run first, because
		// it builds _fxDir.
		foreach (Transform itemEffect in _fxDir[code].transform) {
			if (!itemEffect.gameObject.activeSelf) {
				itemEffect.position = pos;
				if (grounded) {
					itemEffect.rotation = rot;
					itemEffect.GetComponent<IFx>().setGrounded();
				}

				// Position, rotation and grounded state are set before activation, so the effect
				// starts in place.
				itemEffect.gameObject.SetActive(true);
				if (follow != null) {
					itemEffect.GetComponent<IFx>().assignFollowObject(follow);
				}

				return itemEffect.gameObject;
			}
		}

		return null;
	}
}
