/*
 * Drives the main menu through its Canvas buttons and checks the slot labels, the Continue button,
 * the overwrite dialog, what loading a save does, and the analytics event counts. Each test builds
 * the menu with Rig.Load and Assets.Menu, then steps frames with Rig.Frames so button handlers and
 * scene loads finish before anything is read. Results are read from the active scene's name,
 * GlobalControl's savedPlayerData and files under Application.persistentDataPath. Save writes a
 * real save through IOManager.Save and then resets savedPlayerData, so any later value there must
 * come from disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CustomLibrary;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests {
    static string Scene => SceneManager.GetActiveScene().name;
    static PlayerData Data => GlobalControl.gcInstance.savedPlayerData;

    /// <summary>How many analytics events of that name the stand-in service has recorded.</summary>
    internal static int Sent(string name) =>
        ((List<(string name, IDictionary<string, object> data)>)typeof(AnalyticsEvent).GetField("sent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count(e => e.name == name);

    /// <summary>
    /// The path is looked up under Canvas; a child index of 0 or more clicks that child of the
    /// found object, and the default -1 clicks the object itself. Two frames are stepped after the
    /// click so the handler and any scene load it starts can finish.
    /// </summary>
    static void Click(string path, int child = -1) {
        var t = GameObject.Find("Canvas").transform.Find(path);
        (child < 0 ? t : t.GetChild(child)).GetComponent<Button>().onClick.Invoke();
        Rig.Frames(2);
    }

    /// <summary>The Yes/No dialog's buttons: yes, then no.</summary>
    static Button[] Dialog() => GameObject.Find("UISystem/SceneCanvas").GetComponentsInChildren<Button>();

    /// <summary>
    /// Reads the slot field of lastSlot.json; this throws if the file is absent, so it is only
    /// called after a game has been started.
    /// </summary>
    static int LastSlot() => JsonUtility.FromJson<LastSlot>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "lastSlot.json"))).slot;

    /// <summary>A save written by the game: slot, scene, life and the bounce powerup selected.</summary>
    static void Save(int slot, float life, string scene = "lvl1") {
        var d = new PlayerData { slot = slot, SceneID = scene, lifePoints = life };
        // The chained assignment stores one powerup object in both places, and the load test
        // checks that the same reference comes back.
        d.enabledPowerups[2] = d.currentPowerup = Assets.Powerups()[2];
        GlobalControl.gcInstance.savedPlayerData = d;
        IOManager.Save();
        // Cleared so that a later load can only get its values from the file just written.
        GlobalControl.gcInstance.savedPlayerData = new PlayerData();
    }

    [Fact]
    public void SlotMenuLabelsSavedSlotsAndOffersContinue() {
        // A file at slot index 1 is labelled "Slot 2", so labels count from 1 while the indexes
        // used in these tests count from 0.
        Rig.Load(() => { File.WriteAllText(Rig.SaveFile(1), "{}"); Assets.Menu(); });
        Rig.Frames(1);
        var labels = GameObject.Find("Canvas/SlotsMenu").GetComponentsInChildren<Text>().Select(t => t.text);
        Assert.Equal(new[] { "Empty slot", "Slot 2", "Empty slot", "Empty slot" }, labels);
        Assert.True(GameObject.Find("Canvas").transform.Find("Continue").gameObject.activeSelf);
        // This second load writes no save first, and Continue is then expected to be hidden.
        Rig.Load(Assets.Menu);
        Rig.Frames(1);
        Assert.False(GameObject.Find("Canvas").transform.Find("Continue").gameObject.activeSelf);
    }

    [Fact]
    public void NewGameAsksBeforeOverwritingThenStartsLvl1() {
        Rig.Load(() => { File.WriteAllText(Rig.SaveFile(0), "old"); Assets.Menu(); });
        Rig.Frames(1);
        // Taken as a baseline because the recorded events are held in a static list, so the count
        // can also include events from other tests.
        int starts = Sent("game_start");
        Click("NewGame");
        Click("SlotsMenu", 0);
        // Index 1 is No: declining leaves the old save untouched and writes no lastSlot.json.
        Dialog()[1].onClick.Invoke();
        Rig.Frames(1);
        Assert.Empty(Dialog());
        Assert.Equal("old", File.ReadAllText(Rig.SaveFile(0)));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "lastSlot.json")));
        Click("SlotsMenu", 0);
        // Yes overwrites slot 0, starts lvl1 and records 0 as the last slot.
        Dialog()[0].onClick.Invoke();
        Rig.Frames(2);
        Assert.Equal("lvl1", Scene);
        Assert.Equal(0, LastSlot());
        SceneManager.LoadScene("MainMenu");
        Rig.Frames(2);
        Click("NewGame");
        // Slot 3 has no save, so the game starts without showing a dialog.
        Click("SlotsMenu", 3);
        Assert.Equal("lvl1", Scene);
        var saved = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Rig.SaveFile(3)));
        Assert.Equal(("lvl1", 100f, 3), (saved.SceneID, saved.lifePoints, LastSlot()));
        // The stored hash must be exactly 64 lowercase hex characters.
        Assert.Matches("^[0-9a-f]{64}$", saved.hash);
        Assert.Equal("lvl1", JsonUtility.FromJson<PlayerData>(File.ReadAllText(Rig.SaveFile(0))).SceneID);
        Assert.Equal(starts + 3, Sent("game_start"));
    }

    [Fact]
    public void LoadGameTakesOnlyAVerifiedSave() {
        Rig.Load(Assets.Menu);
        Rig.Frames(1);
        Save(1, 40);
        Save(2, 55);
        // lifePoints is changed from 40 to 99 but the hash is left as it was, so this save no
        // longer verifies.
        File.WriteAllText(Rig.SaveFile(1), File.ReadAllText(Rig.SaveFile(1)).Replace("\"lifePoints\":40", "\"lifePoints\":99"));
        string menu = Scene;
        Click("LoadGame");
        Click("SlotsMenu", 1);
        Click("SlotsMenu", 0);
        // Slot 1 (tampered) and slot 0 (never written) both leave the menu open and SceneID empty.
        Assert.Equal((menu, ""), (Scene, Data.SceneID));
        Click("SlotsMenu", 2);
        Assert.Equal("lvl1", Scene);
        Assert.Equal((2, 55f), (Data.slot, Data.lifePoints));
        // The player's live value may be up to one point above the saved 55 after the frames that
        // follow the load.
        Assert.InRange(GlobalControl.gcInstance.player.lifePoints, 55, 56);
        Assert.Same(Assets.Powerups()[2], Data.currentPowerup);
        Assert.Same(Assets.Powerups()[2], Data.enabledPowerups[2]);
    }

    [Fact]
    public void ContinueLoadsTheLastSlot() {
        Rig.Load(Assets.Menu);
        Rig.Frames(1);
        // An empty scene named h1Saved is registered so that a save can refer to it.
        SceneManager.AddScene("h1Saved", () => { });
        Save(1, 40);
        // Slot 2 is saved last, so it becomes the last slot, and Continue must open h1Saved with
        // its values.
        Save(2, 70, "h1Saved");
        SceneManager.LoadScene("MainMenu");
        Rig.Frames(2);
        Assert.NotNull(GameObject.Find("Canvas/Continue"));
        Click("Continue");
        Assert.Equal(("h1Saved", 2, 70f), (Scene, Data.slot, Data.lifePoints));
    }
}
