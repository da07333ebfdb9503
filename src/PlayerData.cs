/*
 * Serializable save data for the player: scene, checkpoint progress, timestamps, power-ups, modals
 * per scene and life points, rendered as JSON by ToString.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SceneUsedModals {
	public string sceneName;

	//list of names for items affected for the modals separated by commas
	public string csvModalKeys;
}

[Serializable]
public class PlayerData {

	public int slot;

	public string SceneID = "";
	/// <summary>
	/// -1 means no checkpoint has been reached in the current scene; LevelManager then uses the
	/// first one.
	/// </summary>
	public int currentCheckpoint = -1;

	public long enterTimestamp;
	public long exitTimestamp;

	public bool[] savedCheckpoints;

	public AbstractPowerup currentPowerup;

	public AbstractPowerup[] enabledPowerups;

	/// <summary>
	/// Fixed at 30 entries.
	/// </summary>
	public SceneUsedModals[] modalsPerScene = new SceneUsedModals[30];

	public float lifePoints;

	public PlayerData() {
		// Without a GlobalControl instance, the power-up fields stay null. Otherwise, the first
		// usable power-up starts both enabled and current.
		if (GlobalControl.gcInstance) {
			var size = GlobalControl.gcInstance.usablePowerups.Length;
			enabledPowerups = new AbstractPowerup[size];
			if (size > 0) {
				enabledPowerups[0] = GlobalControl.gcInstance.usablePowerups[0];
				currentPowerup = enabledPowerups[0];
			}
		}
	}

	public string hash = string.Empty;

	public override string ToString() {
		return JsonUtility.ToJson(this);
	}
}
