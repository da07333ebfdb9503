using UnityEngine;

namespace CustomLibrary {
    /**
    * Helper class for input handling in the game. Can be extended to accept keyboard input or other inputs.
    *
    * Each method does a check of the platform being used to decide how to handle the events received.
    */
    public class MatterInputManager {
        public enum MatterInputType { Left, Right }

        public static bool IsThereInput(MatterInputType mouseInput) {
            return IsThereInput((int) mouseInput);
        }

        /**
         Returns true if there is input to be read on the 'mouseInput' button, which indicates:
         0 for the left button of the mouse
         1 for the right button of the mouse
         2 for a mouse wheel button
         */
        public static bool IsThereInput(int mouseInput = 0) {
            // No input is reported outside InGame, whatever the device.
            if (Helpers.GetUIManager().gameState != GameStates.InGame) {
                return false;
            }

            if (SystemInfo.deviceType == DeviceType.Desktop) return Input.GetMouseButton(mouseInput);

            // Handheld devices always report no input; any device that is neither desktop nor
            // handheld throws.
            if (SystemInfo.deviceType == DeviceType.Handheld) return false;

            throw new IncompatibleDeviceException();
        }

        /**
         Returns Vector2 position of input for movement
         */
        public static Vector2 InputPosForMovement() {
            if (Helpers.GetUIManager().gameState != GameStates.InGame) {
                return new Vector2();
            }

            if (SystemInfo.deviceType == DeviceType.Desktop) return Input.mousePosition;

            // Handheld devices give the zero vector; any other device type throws.
            if (SystemInfo.deviceType == DeviceType.Handheld) return new Vector2();

            throw new IncompatibleDeviceException();
        } // Finishes InputPosForMovement
    }
}
