/*
 * On a right-button input, finds the geometry collider under the pointer, resolves it to a socket
 * trigger, and tells that trigger to undo its actions if it holds an item.
 */
using UnityEngine;

public class AimActionsController : MonoBehaviour {
	public RaycastHit2D aimHittingInfo;
	public LayerMask whatIsGeometry;
	Triggers.SphereSocketTrigger currentTrigger;

	void Update() {
		if (CustomLibrary.MatterInputManager.IsThereInput(CustomLibrary.MatterInputManager.MatterInputType.Right)) {
			var pointed = Physics2D.OverlapPoint(CustomLibrary.Helpers.GetPointOnScreen(), whatIsGeometry);
			if (pointed != null) {
				var pointedItem = pointed.GetComponent<CustomLibrary.IGameItem>();
				var pointedSocket = pointed.GetComponent<Triggers.SphereSocketTrigger>();
				// Cleared on each click so that an earlier target is never undone. An item's pool
				// trigger takes priority over a socket found on the same collider.
				currentTrigger = null;
				if (pointedItem != null && pointedItem.PoolController != null) {
				  	currentTrigger = pointedItem.PoolController.trigger;   
				} else if (pointedSocket != null) {
					currentTrigger = pointedSocket;
				}
				if (currentTrigger != null && currentTrigger.itemAttached) {
					currentTrigger.UndoActions();
				}
			}
		}
	}
}
