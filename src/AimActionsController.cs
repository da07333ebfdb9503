using UnityEngine;

/// <summary>
/// On right input, undoes the actions of the socket trigger under the pointer, found either through
/// a pooled item's controller or on the collider itself.
/// </summary>
public class AimActionsController : MonoBehaviour {
	public RaycastHit2D aimHittingInfo;
	public LayerMask whatIsGeometry;
	Triggers.SphereSocketTrigger currentTrigger;

	void Update() {
		if (CustomLibrary.MatterInputManager.IsThereInput(CustomLibrary.MatterInputManager.MatterInputType.Right)) {
			var hTag = Physics2D.OverlapPoint(CustomLibrary.Helpers.GetPointOnScreen(), whatIsGeometry);
			if (hTag != null) {
				var hTagItem = hTag.GetComponent<CustomLibrary.IGameItem>();
				var hTagTrig = hTag.GetComponent<Triggers.SphereSocketTrigger>();
				currentTrigger = null;
				if (hTagItem != null && hTagItem.PoolController != null) {
				  	currentTrigger = hTagItem.PoolController.trigger;   
				} else if (hTagTrig != null) {
					currentTrigger = hTagTrig;
				}
				if (currentTrigger != null && currentTrigger.itemAttached) {
					currentTrigger.UndoActions();
				}
			}
		}
	}
}
