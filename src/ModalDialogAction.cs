/*
 * Opens a dialog at most once per key in each scene, by keeping the keys already shown as a
 * comma-separated list in the saved player data for that scene. The first time, it can also pause
 * the game by setting timeScale to 0 or take control from the player. ResumeGame reverses
 * whichever of those was set and hides the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using CustomLibrary;
using Triggers;
using System.Linq;

[AddComponentMenu("Triggers and actions/Actions/Modal dialog action")]
[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
public class ModalDialogAction : Triggers.AbstractAction
{
    public bool freezePlayer = false;
    public bool pauseGame = false;
    public bool repetitive = false;
    public bool markOnly = false;
    /// <summary>
    /// Compared as a whole entry against the comma-split list.
    /// </summary>
    public string key;
    public override bool DoAction(bool quick = false)
    {
        // A quick run reports success without recording or showing anything.
        if (quick)
            return true;
        // Only the first entry that matches the active scene is read and updated.
        var sceneModals = GlobalControl.gcInstance.savedPlayerData.modalsPerScene.Where(c => c != null && c.sceneName == SceneManager.GetActiveScene().name).ToArray();
        if (sceneModals.Length > 0)
        {
            string[] keys = sceneModals[0].csvModalKeys.Split(',');
            // Splitting an empty list yields one empty entry, which is treated as no keys.
            if (keys.Length == 1 && keys[0] == "")
                keys = new string[0];
            for (int i = 0; i < keys.Length; i++)
            {
                // Already shown this level: the key is recorded once and no dialog opens.
                if (keys[i] == key)
                {
                    return true;
                }
            }
            // Adds a comma only when the list is not empty: "" becomes "a", and "a" becomes "a,b".
            sceneModals[0].csvModalKeys += sceneModals[0].csvModalKeys.Length > 0 ? "," + key : key;
        }
        else
        {
            // The scene's first dialog takes a free entry, to be saved with the rest.
            var modals = GlobalControl.gcInstance.savedPlayerData.modalsPerScene;
            modals[Array.FindIndex(modals, c => c == null || c.sceneName == "")] = new SceneUsedModals { sceneName = SceneManager.GetActiveScene().name, csvModalKeys = key };
        }

        // With markOnly the key is recorded but no dialog opens.
        if (!markOnly)
        {
            base.gameObject.SetActive(true);
            if (pauseGame)
            {
                // Paused also stops the player's input and physics handling, which only run in
                // InGame or MoveDisabled.
                Helpers.GetUIManager().gameState = GameStates.Paused;
                Time.timeScale = 0f;
            }
            if (freezePlayer)
                Helpers.GetUIManager().disableGameControl();
        }

        return true;
    }

    public override bool UndoAction()
    {
        // Only hides the dialog; the time scale and player control are restored by ResumeGame.
        base.gameObject.SetActive(false);
        return true;
    }

    public void ResumeGame()
    {
        // Each setting is undone only if it was applied, matching the branches in DoAction.
        if (pauseGame)
        {
            Helpers.GetUIManager().gameState = GameStates.InGame;
            Time.timeScale = 1f;
        }
        if (freezePlayer)
            Helpers.GetUIManager().reEnableGameControl();

        base.gameObject.SetActive(false);
    }
}
