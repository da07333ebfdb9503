/*
 * Builds the save-slot menu and sends slot clicks to either a new game or a load, depending on a
 * selection mode set beforehand. Start makes one button per slot, labels each by whether that
 * slot's progress file exists, and shows the continue button only when at least one file does. New
 * or loaded data goes into the global player data before the scene named by its SceneID is loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using CustomLibrary;

public class BootManager : MonoBehaviour
{
    public GameObject slotsMenu, continueGameButton;
    public int slots = 4;
    public GameObject slotButton;

    public GameSelectionMode currentSelectionMode;

    /// <summary>
    /// Takes an int so it can be wired to a UI event; the value is cast straight to
    /// GameSelectionMode.
    /// </summary>
    public void assignSelectionMode(int newMode){
        currentSelectionMode = (GameSelectionMode) newMode;
    }

    void Start()
    {
        bool hasAnyFile = false;
        for (int i = 0; i < slots; i++)
        {   
            // Copied on each iteration so every click listener captures its own slot number rather
            // than the shared loop variable.
            int currentIndex = i;
            // Buttons stack downward 50 units apart from y = 320, so slot index 2 sits at y = 220;
            // SetParent with false keeps this as the local position under the menu.
            Vector3 initPos = new Vector3(0, 320 - 50 * i);
            GameObject button = Instantiate(slotButton);
            button.transform.position = initPos;
            button.transform.SetParent(slotsMenu.transform, false);
            button.GetComponent<Button>().onClick.AddListener(delegate { ManageButtonClick(currentIndex); });

            if (File.Exists(Path.Combine(Application.persistentDataPath, "playerProgress_" +  i.ToString() + ".json")))
            {
                // Labels are 1-based while file names use the 0-based index, so
                // playerProgress_0.json shows as "Slot 1".
                button.GetComponentInChildren<Text>().text = "Slot " + (i + 1); 
                hasAnyFile = true; 
            }
            else
            {
                button.GetComponentInChildren<Text>().text = "Empty slot";
            }
        }
        continueGameButton.SetActive(hasAnyFile);
    }

    public void ContinueLastGame()
    {
        LastSlot lastSlot = JsonUtility.FromJson<LastSlot>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "lastSlot.json")));
        if (IOManager.Load(lastSlot.slot))
        {
            Helpers.LoadLevel(GlobalControl.gcInstance.savedPlayerData.SceneID);
        }
    }

    public void ManageButtonClick(int slot)
    {
        bool fileExist = File.Exists(Path.Combine(Application.persistentDataPath, "playerProgress_" +  slot.ToString() + ".json"));

        UnityEngine.Analytics.AnalyticsEvent.GameStart();
 
        switch(currentSelectionMode){
            case GameSelectionMode.NewGame:
                if (fileExist)
                {   
                    // Overwriting an existing slot needs confirmation, and the slot is reset and
                    // the first level loaded only from the yes callback.
                    Helpers.YesNoDialog(()=>{
                        InitSlot(slot);
                        Helpers.LoadLevel(GlobalControl.gcInstance.savedPlayerData.SceneID);
                    }, null, "Are you sure you want to override this slot", "All progress saved in this slot will be lost, you'll start all over again for this one."); 
                }
                else
                {
                    InitSlot(slot);
                    Helpers.LoadLevel(GlobalControl.gcInstance.savedPlayerData.SceneID);
                }
                break;
            case GameSelectionMode.LoadGame:
                if(IOManager.Load(slot))
                Helpers.LoadLevel(GlobalControl.gcInstance.savedPlayerData.SceneID);
                break;
        }
    }

    private void InitSlot(int slot)
    {
        // Fresh progress starts at scene "lvl1" with 100 life points and becomes the global data
        // before IOManager.Save, so the LoadLevel that follows reads its SceneID.
        PlayerData data = new PlayerData();
        data.slot = slot;
        data.SceneID = "lvl1";
        data.lifePoints = 100;
        GlobalControl.gcInstance.savedPlayerData = data;
        IOManager.Save(true);
    }
}
