/*
 * Polls the keyboard every frame and keeps the trigger's actions done while the key condition
 * holds. With requireAllKeys false that means any listed key; with it true, every listed key.
 * Actions run once on press and undo on release.
 */
using UnityEngine;

namespace Triggers {
    [AddComponentMenu("Triggers and actions/Triggers/Key trigger")]
    public class KeyTrigger : AbstractTrigger
    {
        [Header("Trigger settings")]
        public KeyCode[] keyCodes = { KeyCode.R };
        public bool requireAllKeys = false;
        bool pressed = false;

        void Update() {
            // pressed starts at requireAllKeys. One missing key clears it in all-keys mode, and
            // one held key sets it otherwise, so an empty list counts as pressed in all-keys mode.
            pressed = requireAllKeys;
            foreach(KeyCode key in keyCodes) {
                if (Input.GetKey(key) && !requireAllKeys)
                {
                    pressed = true;
                    break; // This prevents unnecesary loops
                } else if (!Input.GetKey(key) && requireAllKeys) {
                    pressed = false;
                    break; // This prevents unnecesary loops
                }
            }
            if (pressed && !actionsEnabled) {
                DoActions();
            } else if (!pressed && actionsEnabled)
            {
                UndoActions();
            }
        }
    }
}
