/*
 * On scene start, reconciles the saved checkpoint data with the scene. Entering a different scene
 * resets the checkpoint and its saved flags. The player and camera are then placed at the current
 * checkpoint, and every checkpoint is given its index and a reference to this manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour {

	public CheckpointController[] definedCheckpoints = null;
	
	public PlayerData localPlayerData; 

	private void Start() {
		localPlayerData = GlobalControl.gcInstance.savedPlayerData;
		var player = GlobalControl.gcInstance.player;
		var currentScene = SceneManager.GetActiveScene().name;
		var newSceneLoading = localPlayerData.SceneID != currentScene;
		// An empty SceneID means no scene has been recorded yet, which is not treated as a switch.
		// For example, a saved "Level1" while "Level2" is loading resets the checkpoint to -1.
		newSceneLoading = localPlayerData.SceneID != "" ? newSceneLoading : false;
		if (newSceneLoading)
			localPlayerData.currentCheckpoint = -1;
		localPlayerData.SceneID = SceneManager.GetActiveScene().name;
		// A scene with no checkpoints leaves the player where the scene put it.
		if (definedCheckpoints.Length != 0) {
			var checkpoint = 0;
			// -1 means no checkpoint has been reached, which falls back to the first checkpoint.
			if (localPlayerData.currentCheckpoint > -1) {
				checkpoint = localPlayerData.currentCheckpoint;
			}

			// | binds tighter than ||, so the flags are rebuilt when they are null, empty or the
			// scene has changed. The null test comes first, so Length is never read on null.
			if (localPlayerData.savedCheckpoints == null ||
			    localPlayerData.savedCheckpoints.Length == 0 | newSceneLoading) {
				localPlayerData.savedCheckpoints = new bool[definedCheckpoints.Length];
			}

			if (!definedCheckpoints[checkpoint].gameObject.activeSelf) {
				definedCheckpoints[checkpoint].gameObject.SetActive(true);
			}

			player.transform.position = definedCheckpoints[checkpoint].transform.position;
			// Keeps the camera's own z depth while centring it on the checkpoint.
			Camera.main.transform.position = new Vector3(
				definedCheckpoints[checkpoint].transform.position.x,
				definedCheckpoints[checkpoint].transform.position.y,
				Camera.main.transform.position.z);

			for (var i = 0; i < definedCheckpoints.Length; i++) {
				definedCheckpoints[i].CheckpointId = i;
				definedCheckpoints[i].LvlManager = this;
			}
		}
	}
}
