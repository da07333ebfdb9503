/*
 * Keeps a single GlobalControl alive across scene loads, holding the saved player data and the
 * list of usable power-ups; any later copy destroys itself.
 */
using UnityEngine;

public class GlobalControl : MonoBehaviour {
	public static GlobalControl gcInstance;

	public PlayerData savedPlayerData;
	public AbstractPowerup[] usablePowerups;

	private MainCharacterController _player;

	public MainCharacterController player {
		get {
			// Using lazy instantiation
			if (_player == null) {
				// Looks up the character by the GameObject name "MainCharacter" on first access.
				_player = GameObject.Find("MainCharacter").GetComponent<MainCharacterController>();
			}

			return _player;
		}
		set {
			// Just in case player was instantiated manually before
			if (_player == null) {
				// While a player is cached, assignments are ignored.
				_player = value;
			}
		}
	}

	private void Awake() {
		if (gcInstance == null) {
			DontDestroyOnLoad(gameObject);
			// Set before PlayerData is built, because the PlayerData constructor reads gcInstance
			// to size enabledPowerups.
			gcInstance = this;
			savedPlayerData = new PlayerData();
		} else if (gcInstance != this) {
			Destroy(gameObject);
		}
	}
}
