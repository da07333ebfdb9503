/*
 * Forwards pause and level-load requests to the UI manager fetched in Start. AskAndLoadLevel first
 * shows a yes/no dialog and loads the level only from the yes callback.
 */
using UnityEngine;
using CustomLibrary;

public class GameFlowController: MonoBehaviour
{
	private UIManager gameUI;

	void Start()
	{
		gameUI = Helpers.GetUIManager();
	}

	public void PauseControl()
	{
		gameUI.PauseControl();
	}

	public void LoadLevel(string level = "")
	{
		gameUI.LoadLevel(level);
	}

	public void AskAndLoadLevel(string level = "")
	{
		Helpers.YesNoDialog(() => { gameUI.LoadLevel(level); }
		                                   , null
		                                   , "Are you sure you want to continue?"
		                                   , "All progress done since last checkpoint save will be lost.");
	}
}
