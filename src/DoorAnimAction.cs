/*
 * Opens and closes a door by setting the same "opened" and "quick" Animator parameters on both the
 * door's own Animator and a separate light Animator. Animation events can call the public hooks to
 * force the door open or closed, or to play the attached AudioSource.
 */
using UnityEngine;
using Triggers;

[RequireComponent(typeof(Animator))]
[AddComponentMenu("Triggers and actions/Actions/Toggle animation action")]
public class DoorAnimAction : AbstractAction {
	public Animator doorLightAnim;
	private Animator doorAnim;

	void Start() {
		doorAnim = GetComponent<Animator>();
	}

	public override bool DoAction(bool quick = false) {
		doorAnim.SetBool("quick", quick);
		doorLightAnim.SetBool("quick", quick);
		doorAnim.SetBool("opened", true);
		doorLightAnim.SetBool("opened", true);
		return base.DoAction();
	}

	public override bool UndoAction() {
		doorAnim.SetBool("opened", false);
		doorLightAnim.SetBool("opened", false);
		return base.UndoAction();
	}
	
	// Callable by an animation event
	public void forceCloseDoor() {
		UndoAction();
	}	
	
	// Callable by an animation event
	public void forceOpenDoor() {
		DoAction();
	}
	
	// Callable by an animation event
	public void PlayRollingDoor() {
		GetComponent<AudioSource>().Play();
	}
}
