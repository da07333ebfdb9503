/*
 * Plays whole levels through the rig to check checkpoint saving and replay, starting at a saved
 * checkpoint, death and reload, pausing, scene exits, quitting, the HUD and modal dialogs. Saved
 * state is read back from slot 0's JSON file, and sent events are counted through MenuTests.Sent.
 * Small helpers feed input for a set number of frames or seconds, build a LevelManager with
 * checkpoints and click dialog buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CustomLibrary;
using Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelFlowTests {
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    /// <summary>
    /// Loads a level once, before any member of the class is first used.
    /// </summary>
    static LevelFlowTests() => Rig.Level();

    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Looked up anew on each access, so it follows the UIManager of whichever level is loaded.
    /// </summary>
    static UIManager UI => GameObject.Find("UISystem").GetComponent<UIManager>();

    /// <summary>
    /// Reads a named parameter, as a boxed object, from the Animator of a UIManager child, through
    /// the Animator's non-public parameters dictionary.
    /// </summary>
    static object Param(string hud, string name) =>
        ((Dictionary<string, object>)typeof(Animator).GetField("parameters", Hidden).GetValue(UI.transform.Find(hud).GetComponent<Animator>()))[name];

    /// <summary>
    /// Re-reads the file on each call, so it reflects the latest write.
    /// </summary>
    static PlayerData Saved() => JsonUtility.FromJson<PlayerData>(File.ReadAllText(Rig.SaveFile(0)));

    static void Walk(float axis, float seconds) {
        // The axis is reset after the wait so later frames do not keep walking.
        Input.SetAxis("Horizontal", axis);
        Rig.Seconds(seconds);
        Input.SetAxis("Horizontal", 0);
    }

    static CheckpointController[] Checkpoints(params float[] xs) {
        var manager = Assets.Make("LevelManager").AddComponent<LevelManager>();
        // Each checkpoint stands at y 40 and is named C plus its x, and its place in the array
        // becomes its checkpointId.
        return manager.definedCheckpoints = xs.Select(x => Assets.Checkpoint("C" + x, x, 40)).ToArray();
    }

    static void Press(KeyCode key) {
        // Held for exactly one frame, so code reading the key as pressed sees it once.
        Input.SetKey(key, true);
        Rig.Frames(1);
        Input.SetKey(key, false);
    }

    static void Answer(int button) {
        // Clicks the button at that index among SceneCanvas's buttons, then runs a frame. In these
        // tests 0 confirms a yes-no dialog and 1 declines it.
        GameObject.Find("UISystem/SceneCanvas").GetComponentsInChildren<Button>()[button].onClick.Invoke();
        Rig.Frames(1);
    }

    [Fact]
    public void CheckpointSavesOnceUnlessReusable() {
        CheckpointController[] cps = null;
        var player = Rig.Level(() => {
            cps = Checkpoints(0, 900);
            var action = Assets.Make("Action", null, -150, 40);
            Assets.Box<BoxCollider2D>(action, 20, 200, true);
            action.AddComponent<ColliderTrigger>();
            action.AddComponent<CheckpointAction>().checkpoint = cps[1];
        });
        // Loading at checkpoint 0 saves at once with full life and plays the HUD's Saved state.
        Assert.True(UI.transform.Find("HUD/GameSaved").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Saved"));
        Assert.Equal((0, 100f), (Saved().currentCheckpoint, Saved().lifePoints));
        int saves = MenuTests.Sent("saved_checkpoint");
        player.healPoints = 0;
        player.lifePoints = 60;
        Walk(1, 0.4f);
        Walk(-1, 0.4f);
        // Walking back over a used checkpoint sends no save, so the saved life stays 100 though
        // the player has 60.
        Assert.Equal((saves, 100f), (MenuTests.Sent("saved_checkpoint"), Saved().lifePoints));
        cps[0].canBeUsedAgain = true;
        Walk(1, 0.4f);
        Walk(-1, 0.4f);
        // Once the checkpoint is reusable, the same pass saves again with the current 60.
        Assert.Equal((0, 60f), (Saved().currentCheckpoint, Saved().lifePoints));
        Walk(-1, 0.6f);
        // The action trigger at x -150 saves checkpoint 1 without the player reaching it, marking
        // both as saved with one more event.
        Assert.Equal(1, Saved().currentCheckpoint);
        Assert.Equal(new[] { true, true }, Saved().savedCheckpoints);
        Assert.Equal(saves + 2, MenuTests.Sent("saved_checkpoint"));
    }

    [Fact]
    public void LevelStartsAtTheSavedCheckpointAndReplaysIt() {
        CheckpointController[] cps = null;
        ColliderTrigger replay = null;
        // Loads a level whose saved data points to checkpoint 1 of savedScene, where null means
        // this scene; the scene itself places the player at x 300.
        void Start(string savedScene) => Rig.Level(() => {
            var d = GlobalControl.gcInstance.savedPlayerData;
            d.SceneID = savedScene ?? Scene;
            d.currentCheckpoint = 1;
            d.savedCheckpoints = new[] { true, true };
            cps = Checkpoints(0, 600);
            replay = Assets.Make("Replay", null, 0, 900).AddComponent<ColliderTrigger>();
            cps[1].enableTriggers = new[] { replay };
        }, 300);
        Start(null);
        // In the same scene the player starts at checkpoint 1's x, and the camera follows to
        // within 10.
        Assert.Equal(600f, GlobalControl.gcInstance.player.transform.position.x);
        Assert.InRange(Camera.main.transform.position.x, 590, 610);
        Assert.Equal(1, cps[1].checkpointId);
        Assert.True(replay.actionsEnabled && replay.quickMode);
        Rig.Frames(3);
        // The replay trigger starts enabled in quick mode and leaves quick mode within three
        // frames.
        Assert.False(replay.quickMode);
        Start("elsewhere");
        // In a different scene the data is reset to checkpoint 0, only the first is marked saved,
        // and nothing is replayed.
        Assert.Equal(0f, GlobalControl.gcInstance.player.transform.position.x);
        Assert.Equal(new[] { true, false }, GlobalControl.gcInstance.savedPlayerData.savedCheckpoints);
        Assert.False(replay.actionsEnabled);
        // a new scene with no checkpoints keeps the player where the scene put it
        Rig.Level(() => {
            GlobalControl.gcInstance.savedPlayerData.SceneID = "elsewhere";
            Assets.Make("LevelManager").AddComponent<LevelManager>();
        }, 300);
        Assert.Equal(300f, GlobalControl.gcInstance.player.transform.position.x);
        // With no checkpoints, the data takes this scene's name and -1 as the current checkpoint.
        Assert.Equal((Scene, -1), (GlobalControl.gcInstance.savedPlayerData.SceneID, GlobalControl.gcInstance.savedPlayerData.currentCheckpoint));
    }

    [Fact]
    public void DeathFadesAndReloadsTheSavedCheckpoint() {
        var player = Rig.Level(() => Checkpoints(0, 200));
        player.healPoints = 0;
        player.lifePoints = 70;
        Walk(1, 1);
        // Only the in-memory data is set back; after the reload the player is still at checkpoint
        // 1 with the saved 70.
        GlobalControl.gcInstance.savedPlayerData.currentCheckpoint = 0;
        var ui = UI;
        int fails = MenuTests.Sent("level_fail " + Scene);
        player.SetLifePoints(-100, DamageType.Melee);
        Assert.Equal((GameStates.MoveDisabled, true, fails + 1), (ui.gameState, player.disabledGameplay, MenuTests.Sent("level_fail " + Scene)));
        foreach (var hud in new[] { "LifePoints", "MatterCounter", "HUDBase", "HUDMatter", "PUSlotContainer/PowerupSlot(Clone)" })
            Assert.False(ui.transform.Find("HUD/" + hud).gameObject.activeSelf);
        float alpha = ui.HUD_blackener.color.a;
        Rig.Seconds(1.2f);
        // The blackener first fades toward clear for 1.2 s, then darkens again before the old
        // player object is destroyed.
        Assert.True(ui.HUD_blackener.color.a < alpha);
        alpha = ui.HUD_blackener.color.a;
        Rig.Seconds(1.2f);
        Assert.True(ui.HUD_blackener.color.a > alpha && player);
        Rig.Seconds(0.3f);
        Assert.False(player);
        player = GlobalControl.gcInstance.player;
        var data = GlobalControl.gcInstance.savedPlayerData;
        Assert.Equal((200f, 1, 70f), (player.transform.position.x, data.currentCheckpoint, data.lifePoints));
        // Life may have grown by up to one point since the reload.
        Assert.InRange(player.lifePoints, 70, 71);
    }

    [Fact]
    public void EscapeAndPauseControlTogglePause() {
        Rig.Level(() => Assets.Make("Flow").AddComponent<GameFlowController>());
        var flow = GameObject.Find("Flow").GetComponent<GameFlowController>();
        var toggles = new Action[] { () => Press(KeyCode.Escape), flow.PauseControl, flow.PauseControl, () => Press(KeyCode.Escape) };
        for (int i = 0; i < toggles.Length; i++) {
            toggles[i]();
            // Even steps pause and odd ones resume, whether by Escape or by PauseControl.
            bool paused = i % 2 == 0;
            Assert.Equal((paused ? GameStates.Paused : GameStates.InGame, paused ? 0f : 1f, paused), (UI.gameState, Time.timeScale, UI.pausePanel.activeSelf));
        }
    }

    [Fact]
    public void LevelExitAskedLoadAndQuit() {
        SceneManager.AddScene("h1Next", () => Assets.Make("Next"));
        Rig.Level(() => {
            var exit = Assets.Make("Exit", null, 100, 40);
            Assets.Box<BoxCollider2D>(exit, 20, 200, true);
            exit.AddComponent<ChangeSceneController>().sceneName = "h1Next";
        });
        string level = Scene;
        int completed = MenuTests.Sent("level_complete " + level);
        Walk(1, 0.5f);
        // Walking into the exit loads h1Next and sends level_complete for the level just left.
        Assert.Equal(("h1Next", completed + 1), (Scene, MenuTests.Sent("level_complete " + level)));

        Rig.Level(() => Assets.Make("Flow").AddComponent<GameFlowController>());
        level = Scene;
        try {
            UI.quitApp();
            Assert.True(Application.quitRequested);
        } finally {
            // Reset through reflection so the request does not stay set for later tests.
            typeof(Application).GetProperty("quitRequested").SetValue(null, false);
        }
        var flow = GameObject.Find("Flow").GetComponent<GameFlowController>();
        flow.AskAndLoadLevel("h1Next");
        // Declining closes the dialog and keeps the level even after 3 s.
        Answer(1);
        Rig.Seconds(3);
        Assert.Equal(level, Scene);
        Assert.Null(GameObject.Find("UISystem/SceneCanvas/YesNoDialog(Clone)"));
        flow.PauseControl();
        flow.AskAndLoadLevel("h1Next");
        Answer(0);
        // Confirming loads h1Next between 2.5 and 2.7 s later.
        Rig.Seconds(2.5f);
        Assert.Equal(level, Scene);
        Rig.Seconds(0.2f);
        Assert.Equal("h1Next", Scene);
    }

    [Fact]
    public void HudShowsLifeMatterAndEnabledPowerupSlots() {
        // Clearing the first enabled powerup before load leaves every slot hidden.
        var player = Rig.Level(() => GlobalControl.gcInstance.savedPlayerData.enabledPowerups[0] = null);
        player.healPoints = 0;
        player.lifePoints = 70;
        Rig.Frames(1);
        // The Life parameter holds the life lost: 100 - 70 = 30.
        Assert.Equal(30f, Param("HUD/LifePoints", "Life"));
        bool[] Shown() => Enumerable.Range(0, 4).Select(i => UI.PUSlotContainer.GetChild(i).gameObject.activeSelf).ToArray();
        Assert.Equal(new bool[4], Shown());
        Assets.Powerups()[2].ImplementPowerup();
        // Implementing powerup 2 shows its slot and the first slot again.
        Assert.Equal(new[] { true, false, true, false }, Shown());
    }

    [Fact]
    public void ModalDialogShownOncePerSceneAndSaved() {
        CheckpointController[] cps = null;
        ModalDialogAction modal = null;
        ColliderTrigger trigger = null;
        Rig.Level(() => {
            cps = Checkpoints(0);
            modal = Assets.Make("Dialog").AddComponent<ModalDialogAction>();
            modal.key = "intro";
            modal.gameObject.SetActive(false);
            trigger = Assets.Make("Trigger", null, 0, 900).AddComponent<ColliderTrigger>();
            trigger.attachActions = new AbstractAction[] { modal };
        });
        trigger.DoActions();
        // The first DoActions shows the modal; after ResumeGame, the second call keeps it hidden.
        Assert.True(modal.gameObject.activeSelf);
        modal.ResumeGame();
        trigger.DoActions();
        Rig.Frames(1);
        Assert.False(modal.gameObject.activeSelf);
        cps[0].SaveCheckpoint();
        var entry = Saved().modalsPerScene.Single(m => m.sceneName == Scene);
        // Saving records the shown key for this scene, and the file then loads back.
        Assert.Equal("intro", entry.csvModalKeys);
        Assert.True(IOManager.Load(0));
    }
}
