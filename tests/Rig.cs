using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads small scenes built in the test, with the example's prefabs, and plays frames.</summary>
static class Rig {
    static int scenes;

    /// <summary>Runs as the tests load, before any test makes the powerups that read the Resources.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Setup() {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
        Assets.Setup();
    }

    /// <summary>Builds a scene with `build`, loads it and plays one frame; a clean slate for time,
    /// input and the save folder.</summary>
    public static void Load(Action build) {
        Time.timeScale = 1;
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) Input.SetKey(key, false);
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("TrueJump", 0);
        Input.SetMouseButton(0, false);
        Input.SetMouseButton(1, false);
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
        foreach (var f in Directory.GetFiles(Application.persistentDataPath)) File.Delete(f);
        if (GlobalControl.gcInstance != null) GlobalControl.gcInstance.savedPlayerData = new PlayerData();
        string name = "test" + ++scenes;
        SceneManager.AddScene(name, build);
        SceneManager.LoadScene(name);
        Frames(1);
    }

    /// <summary>A level: camera, UI, FX, player standing on ground at x, and what `extra` adds.</summary>
    public static MainCharacterController Level(Action extra = null, float x = 0) {
        Load(() => {
            Assets.LevelCore(x, 32);
            Assets.Ground(x, -50, 2000, 100);
            extra?.Invoke();
        });
        Frames(1);
        return GlobalControl.gcInstance.player;
    }

    public static void Frames(int n) => Application.RunFrames(n);

    public static void Seconds(float s) => Frames((int)Math.Ceiling(s / 0.02f));

    public static string SaveFile(int slot) => Path.Combine(Application.persistentDataPath, "playerProgress_" + slot + ".json");
}
