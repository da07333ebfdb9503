using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CustomLibrary {
    /**
     * Class to store helper methods, such as abstraction of classes or methods to achieve cleaner or more readable code
     * throughout the project.
     */
    public class Helpers {
        /*
         * Returns point on screen.
         */
        public static Vector3 GetPointOnScreen() {
            // Gives a zero vector outside InGame and on handheld devices, so the ray then starts
            // from the screen corner.
            Vector2 inputPosition = MatterInputManager.InputPosForMovement();
            Ray ray = Camera.main.ScreenPointToRay(inputPosition);

            // This is the z = 0 plane where the 2D scene lies; the hit point is where the camera
            // ray meets it.
            var plane = new Plane(Vector3.forward,
                Vector3.zero);
            plane.Raycast(ray,
                out float intersectionDistance);
            return ray.GetPoint(intersectionDistance); // Point on screen to produce movement
        }

        /*
         * Looks for the game object with the given name in the scene/prefab. If found, the component T
         * is searched in the game object found. If either is not found, default(T) is returned.
         */
        public static T FindAndGetComponent<T>(string name) {
            GameObject gameObject = GameObject.Find(name);
            // Returns default(T) when no object has that name, and null for a reference type.
            return gameObject != null ? gameObject.GetComponent<T>() : default;
        }

        /*
         * Returns the UIManager class, from the prefab UISystem.
         */
        public static UIManager GetUIManager() {
            // Needs an active object named "UISystem" in the scene.
            return GameObject.Find("UISystem").GetComponent<UIManager>();
        }

        /*
         * Returns the FXManager class, from the prefab FX.
         */
        public static FXManager GetFXManager() {
            return GameObject.Find("FX").GetComponent<FXManager>();
        }

        /*
         * Returns the main character script, MainCharacterController
         */
        public static MainCharacterController GetCharacter() {
            return GlobalControl.gcInstance.player;
        }

        /*
         * Loads level, if no argument sceneName is provided, current scene is reloaded. 
         */
        public static void LoadLevel(string sceneName = "") {
            // An empty name reloads the active scene.
            if (sceneName == "") {
                sceneName = SceneManager.GetActiveScene().name;
            }

            SceneManager.LoadScene(sceneName);
        }

        /*
         * Show dialog with yes button, no button, title, and message to display.
         *
         * Requires both buttons to have a callback in order to destroy the whole dialog (Prefab containing YesNoDialog panel).
         */
        public static void YesNoDialog(UnityAction yesCallback,
            UnityAction noCallback = null,
            string title = "",
            string message = "") {
            GameObject canvas = GameObject.Find("UISystem/SceneCanvas");
            // The dialog prefab needs at least two Text and two Button children: title, then
            // message; yes, then no.
            GameObject yesNoDialogObj = UnityEngine.Object.Instantiate(GetUIManager().yesNoDialog, canvas.transform);
            Text[] texts = yesNoDialogObj.GetComponentsInChildren<Text>();
            texts[0].text = title;
            texts[1].text = message;
            Button[] buttons = yesNoDialogObj.GetComponentsInChildren<Button>();
            // Both buttons destroy the dialog before their callbacks run; the no button destroys
            // it even without a callback.
            buttons[0].onClick.AddListener(() => UnityEngine.Object.Destroy(yesNoDialogObj));
            buttons[0].onClick.AddListener(yesCallback);
            buttons[1].onClick.AddListener(() => UnityEngine.Object.Destroy(yesNoDialogObj));
            if (noCallback != null) {
                buttons[1].onClick.AddListener(noCallback);
            }
        }

        /*
         * Get the current powerup of the player's data
         */
        public static AbstractPowerup GetCurrentPowerup() {
            return GlobalControl.gcInstance.savedPlayerData.currentPowerup;
        }
    }
}
