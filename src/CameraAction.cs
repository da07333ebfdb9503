/*
 * Points the main camera's controller at a chosen transform and swing when triggered, then resets
 * it to null after time seconds; a quick trigger resets it at once. Start fetches the controller,
 * so it must run before DoAction.
 */
using UnityEngine;
using Triggers;

[AddComponentMenu("Triggers and actions/Actions/Camera Action")]
public class CameraAction : AbstractAction {

	public Transform newTransform;
	public float newSwing;
	public float time;
	private CameraController camControl;

	// Use this for initialization
	void Start () {
		if(newTransform == null)
			newTransform = transform;
		camControl = Camera.main.GetComponent<CameraController>();
	}
	
	public override bool DoAction(bool quick = false) {
		if(quick)
		{
			camControl.ChangeCameraHandler(null);
			return true;
		}
		camControl.ChangeCameraHandler(newTransform, newSwing);
		// A repeated trigger restarts the restore timer.
		CancelInvoke("RestoreCameraHandler");
		Invoke("RestoreCameraHandler", time);
		return true;
	}

	void RestoreCameraHandler()
	{
		camControl.ChangeCameraHandler(null);
	}
}
