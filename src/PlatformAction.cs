/*
 * Switches the sibling PlatformController's speed to newPlatformSpeed when triggered and back to
 * initialPlatformSpeed when undone. Start applies the initial speed, overwriting whatever the
 * controller held, so the platform begins at that value.
 */
using UnityEngine;
using Triggers;

[DisallowMultipleComponent]
[RequireComponent(typeof(PlatformController))]
[AddComponentMenu("Triggers and actions/Actions/Platform action")]
public class PlatformAction : AbstractAction {
	public float newPlatformSpeed = 1f;
	public float initialPlatformSpeed;
	private PlatformController platformCtrl;
	// Use this for initialization
	void Start () {
		platformCtrl = GetComponent<PlatformController>();
		platformCtrl.speed = initialPlatformSpeed;
	}
	
	public override bool DoAction(bool quick = false) {
		platformCtrl.speed = newPlatformSpeed;
		return true;
	}

	public override bool UndoAction() {
		platformCtrl.speed = initialPlatformSpeed;
		return true;
	}
}
