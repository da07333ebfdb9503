/*
 * Marks a level checkpoint as passed, records it in the global player data and writes progress to
 * disk, either when the player enters its trigger or when an action calls SaveCheckpoint. On scene
 * start, a checkpoint already recorded as passed replays its linked triggers' actions in quick
 * mode and turns quick mode off again a short time later, which restores the level to its state
 * past that point.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using Triggers;
using CustomLibrary;

public class CheckpointController : MonoBehaviour
{
    public bool canBeUsedAgain;
    public AbstractTrigger[] enableTriggers;
    public int checkpointId;

    [SerializeField] private bool alreadyPassed;
    public PlayerData playerData;
    public bool triggerEnabled = true;

    private UIManager ui;
    private LevelManager lvlManager;

    // Use this for initialization
    void Start()
    {
        ui = Helpers.GetUIManager();

        playerData = GlobalControl.gcInstance.savedPlayerData;

        // The saved array is indexed by checkpointId, so the id must be below its length; a
        // missing or empty array leaves the checkpoint unpassed.
        if (playerData.savedCheckpoints != null && playerData.savedCheckpoints.Length > 0)
        {
            alreadyPassed = GlobalControl.gcInstance.savedPlayerData.savedCheckpoints[checkpointId];

            if (alreadyPassed)
            {
                foreach (AbstractTrigger t in enableTriggers)
                {
                    t.EnableQuickMode();
                    t.DoActions();
                }

                // Quick mode is switched off 0.05 s later rather than in the same frame as the
                // replayed actions.
                StartCoroutine(DisableQuickMode(0.05f));
            }
        }
    }

    IEnumerator DisableQuickMode(float time)
    {
        yield return new WaitForSeconds(time);
        foreach (AbstractTrigger t in enableTriggers)
        {
            t.DisableQuickMode();
        }
    }

    public int CheckpointId
    {
        get { return checkpointId; }
        set { checkpointId = value; }
    }

    public LevelManager LvlManager
    {
        get { return lvlManager; }
        set { lvlManager = value; }
    }

    public bool SaveCheckpoint()
    {
        alreadyPassed = true;

        // SavePlayerInfo runs before this checkpoint is flagged and made current, and the
        // IOManager.Save below comes after both.
        GlobalControl.gcInstance.player.SavePlayerInfo();
        playerData.savedCheckpoints[checkpointId] = true;
        playerData.currentCheckpoint = checkpointId;

        string eventName = "saved_checkpoint";
        UnityEngine.Analytics.AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
    {
        {"checkpointId", checkpointId},
        {"time_elapsed", Time.timeSinceLevelLoad},
        {"level", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}
    });

        try
        {
            IOManager.Save(true);
            ui.saveGame();
            return true;
        }
        catch (IOException e)
        {
            Debug.Log(e.Message);
            return false;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (triggerEnabled && other.CompareTag("Player"))
        {
            // A checkpoint that has already been passed saves again only when canBeUsedAgain is
            // set.
            if ( (!alreadyPassed) || canBeUsedAgain)
            {
                SaveCheckpoint();
            }
        }
    }
}
