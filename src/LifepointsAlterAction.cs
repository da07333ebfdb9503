/*
 * Applies lifepointsPerTick to the character from Helpers.GetCharacter through SetLifePoints on
 * every FixedUpdate while alterMode is set. DoAction sets the flag and UndoAction clears it, so
 * the rate follows the physics timestep.
 */
using UnityEngine;
using Triggers;
using CustomLibrary;

[AddComponentMenu("Triggers and actions/Actions/Lifepoints alter action")]
public class LifepointsAlterAction : AbstractAction {
	public float lifepointsPerTick;
	private ILifeform selectedLifeform;
	private bool alterMode;

	void Start() {
		selectedLifeform = Helpers.GetCharacter();
	}

	public override bool DoAction(bool quick = false) {
		alterMode = true;
		return true;
	}

	public override bool UndoAction() {
		alterMode = false;
		return true;
	}

	void FixedUpdate() {
		if(alterMode) {
			selectedLifeform.SetLifePoints(lifepointsPerTick, DamageType.None);
		}
	}

}
