// The host's part: starts the game in the engine stand-in and plays it from lines typed on
// standard input, printing one status line after each "frames N".
using System;
using System.Globalization;
using CustomLibrary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    public static void Main() {
        Assets.Setup();
        SceneManager.LoadScene("MainMenu");
        Play(1);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
            string[] w = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            try {
                Run(w);
            } catch (Exception e) {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Run(string[] w) {
        switch (w[0]) {
            case "frames":
                Play(int.Parse(w[1]));
                Console.WriteLine(Status());
                break;
            case "key":
            case "unkey":
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true), w[0] == "key");
                break;
            case "axis":
                Input.SetAxis(w[1], Number(w[2]));
                break;
            case "mouse":
                Input.SetMousePosition(new Vector3(Number(w[1]), Number(w[2])));
                break;
            case "button":
            case "unbutton":
                Input.SetMouseButton(int.Parse(w[1]), w[0] == "button");
                break;
            case "click":
                GameObject target = GameObject.Find(w[1]) ?? throw new ArgumentException("no active object " + w[1]);
                Button[] buttons = target.GetComponentsInChildren<Button>();
                buttons[w.Length > 2 ? int.Parse(w[2]) : 0].onClick.Invoke();
                break;
            default:
                throw new ArgumentException("unknown command " + w[0]);
        }
    }

    static void Play(int frames) {
        for (int i = 0; i < frames && !Application.quitRequested; i++) {
            try {
                Application.RunFrames(1);
            } catch (AggregateException e) {
                foreach (var inner in e.InnerExceptions) Console.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
            }
        }
    }

    static string Status() {
        string scene = SceneManager.GetActiveScene().name;
        UIManager ui = Helpers.FindAndGetComponent<UIManager>("UISystem");
        GameObject player = GameObject.Find("MainCharacter");
        string status = $"frame {Time.frameCount} scene {scene} state {(ui != null ? ui.gameState.ToString() : "-")}";
        if (player == null) return status;
        var character = player.GetComponent<MainCharacterController>();
        var device = player.GetComponent<HexMatterDeviceController>();
        Vector3 p = player.transform.position;
        return status + FormattableString.Invariant($" pos ({p.x:F1}, {p.y:F1}) life {character.lifePoints:F1} units {device.matterCount}/{device.maxMatterUnits}")
               + " powerup " + GlobalControl.gcInstance.savedPlayerData.currentPowerup?.GetType().Name;
    }
}
