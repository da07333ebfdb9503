/*
 * Shows a UI slot's highlight when the saved current powerup equals the enabled powerup at this
 * slot index, and tints it with the colour of the usable powerup at the same index. Update
 * re-checks only when the saved current powerup differs from the cached one.
 */
using UnityEngine;
using CustomLibrary;
using UnityEngine.UI;

public class UIPowerupSlot: MonoBehaviour
{
	public GameObject selectedItem;
	public int slot;
	public Color powerupColor;

	private AbstractPowerup currentPowerup;

	void Start()
	{
		selectedItem.SetActive(GlobalControl.gcInstance.savedPlayerData.enabledPowerups[slot] == GlobalControl.gcInstance.savedPlayerData.currentPowerup);
		currentPowerup = GlobalControl.gcInstance.savedPlayerData.currentPowerup;
		powerupColor = GlobalControl.gcInstance.usablePowerups[slot].powerupColor;
		selectedItem.GetComponent<Image>().color = powerupColor;
	}

	// Update is called once per frame
	void Update()
	{
		if(currentPowerup != GlobalControl.gcInstance.savedPlayerData.currentPowerup) {
			selectedItem.SetActive(GlobalControl.gcInstance.savedPlayerData.enabledPowerups[slot] == GlobalControl.gcInstance.savedPlayerData.currentPowerup);
			currentPowerup = GlobalControl.gcInstance.savedPlayerData.currentPowerup;
		}
	}
}
