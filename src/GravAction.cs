/*
 * Switches this object's AreaEffector2D force between the triggered magnitude and angle and the
 * initial values, which default to 10 and 90. Undo writes the initial fields rather than values
 * read from the effector at start.
 */
using UnityEngine;
using Triggers;

[DisallowMultipleComponent]
[RequireComponent(typeof(GravController))]
[AddComponentMenu("Triggers and actions/Actions/Gravity liquid action")]
public class GravAction : AbstractAction {
	public float newMagnitude;
	public float newAngle;
	
	public float initialMagnitude = 10;
	public float initialAngle = 90;
	
	private AreaEffector2D effectsProp;

	void Start() {
		effectsProp = GetComponent<AreaEffector2D>();
	}

	public override bool DoAction(bool quick = false) {
		effectsProp.forceMagnitude = newMagnitude;
		effectsProp.forceAngle = newAngle;
		return true;
	}
	
	public override bool UndoAction() {
		effectsProp.forceMagnitude = initialMagnitude;
		effectsProp.forceAngle = initialAngle;
		return true;
	}

}
