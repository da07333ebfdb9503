/*
 * Toggles a platform-driven door. Start configures the PlatformController from startActive, and
 * each Do or Undo flips its haltMovement flag after 0.1 s and asks a moving platform to reverse. A
 * quick Do instead snaps the platform to its last position and marks it enabledAndBlocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Triggers;

[DisallowMultipleComponent]
[RequireComponent(typeof(PlatformController))]
[AddComponentMenu("Triggers and actions/Actions/Platform toggle action")]
public class DoorAction : AbstractAction {
	public bool startActive;
	
	private PlatformController platformCtrl;
	
	void Start() {
		platformCtrl = GetComponent<PlatformController>();
		platformCtrl.timeStuck = 0;
		platformCtrl.initMovementSettings(!startActive);
	}
	
	public override bool DoAction(bool quick = false) {
		if(quick)
		{
			Transform t = platformCtrl.positions[platformCtrl.positions.Length - 1];
			platformCtrl.platformObject.transform.position = t.position;
			platformCtrl.enabledAndBlocked = true;
		}
		else 
		{
			base.StartCoroutine(HaltMovement(0.1f));
		}
		return base.DoAction();
	}

	public override bool UndoAction() {
		base.StartCoroutine(HaltMovement(0.1f));
		return base.UndoAction();
	}

	IEnumerator HaltMovement(float time) {
		yield return new WaitForSeconds(time);
		// This flips the flag instead of setting it, so Do and Undo must alternate to keep the
		// door in step.
		platformCtrl.haltMovement = !platformCtrl.haltMovement;
		if(platformCtrl.inMovement)
			platformCtrl.quitAndInvert = true;
	}
}
