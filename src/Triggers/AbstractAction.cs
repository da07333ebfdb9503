using UnityEngine;

namespace Triggers {
	/// <summary>
	/// Base class that represents a game action
	/// </summary>	
	public abstract class AbstractAction: MonoBehaviour {
		
		/// <summary>
		/// Called when the action is triggered
		/// </summary>
		/// <param name="quick">If set to <c>true</c> quick.</param>
		public virtual bool DoAction(bool quick = false) {
			// By default nothing happens and success is reported. DoorAction and DoorAnimAction
			// return these results.
			return true;
		}

		/// <summary>
		/// Called when the action undone
		/// </summary>
		public virtual bool UndoAction() {
			return true;
		}
	}
}
