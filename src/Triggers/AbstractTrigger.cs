using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Triggers {

    /** Abstract version of the class Trigger. Used to avoid repeating
     * the same actions over different triggers */
    public abstract class AbstractTrigger : MonoBehaviour
    {
        /// <summary>
        /// Optional combiner: when set, this trigger registers itself in Start and asks it to
        /// re-check after every DoActions and UndoActions.
        /// </summary>
        [Header("Solletix event trigger")]
        public MultiTrigger composerMultitrigger;
        public AbstractAction[] attachActions; /** Actions directly attached to this trigger */
        public UnityEvent callableActions; /** Actions to do when the trigger is activated */
        public UnityEvent callableUndoActions; /** Actions to undo when the trigger is deactivated  */
        public bool quickMode; /** Executes actions immediatly */
        public bool actionsEnabled; /** True if the actions have been done */
        public bool perpetual; /** Once activated, never deactivate */
        /// <summary>
        /// Values below 1 turn the timed undo off; with 3, the actions are undone 3 seconds after
        /// DoActions unless the trigger is perpetual.
        /// </summary>
        public float time = -1; /** If time is at least 1, the actions are undone after that time */
        public RuneTracer runes;
        private AbstractAction[] _actionComponents;
        private IEnumerator _timedUndo;

        /// <summary>
        /// Caches the AbstractAction components on this object, so actions added later at runtime
        /// are not run.
        /// </summary>
        public virtual void Start() {
            _actionComponents = GetComponents<AbstractAction>();

            if (runes != null) {
                // Rune colour for the idle state; UndoActions sets the same colour back.
                runes.ChangeColor(new Color(0.067f, 0.882f, 0f));
            }

            // Prepare for multitrigger
            if (composerMultitrigger != null) composerMultitrigger.triggersToValidate.Add(this);
        }

        public virtual void EnableQuickMode() {
            quickMode = true;
        }

        public virtual void DisableQuickMode() {
            quickMode = false;
        }

        /** Do the assigned actions */
        public virtual void DoActions() {
            actionsEnabled = true;
            if (runes != null) {
                runes.ChangeColor(new Color(0f, 0.773f, 0.882f));
            }

            foreach (AbstractAction action in attachActions) action.DoAction(quickMode);
            foreach (AbstractAction action in _actionComponents) action.DoAction(quickMode);
            callableActions.Invoke();
            // Each call restarts the timer, so the undo comes time seconds after the last one.
            if (time >= 1 && !perpetual) {
                if (_timedUndo != null) StopCoroutine(_timedUndo);
                _timedUndo = TimedUndoActions();
                StartCoroutine(_timedUndo);
            }

            // Check for multitrigger
            if (composerMultitrigger != null) composerMultitrigger.validateTrigger();
        }

        /** Undo actions after time seconds */
        IEnumerator TimedUndoActions() {
            yield return new WaitForSeconds(time);
            UndoActions();
        }

        /** Undo the actions previously done */
        public virtual void UndoActions() {
            if (perpetual) return;
            if (time >= 1 && !perpetual) {
                StopCoroutine(_timedUndo);
            }
            // The timer is stopped before this check, so a pending timed undo is cancelled even
            // when nothing is active.
            if (!actionsEnabled) return; // Undo actions through this

            // Cleared before the actions run, so a multitrigger checking during undo sees this
            // trigger as inactive.
            actionsEnabled = false;

            if (runes != null) {
                runes.ChangeColor(new Color(0.067f, 0.882f, 0f));
            }

            foreach (AbstractAction action in attachActions) action.UndoAction();
            foreach (AbstractAction action in _actionComponents) action.UndoAction();
            callableUndoActions.Invoke();

            // Check for multitrigger
            if (composerMultitrigger != null) composerMultitrigger.validateTrigger();
        }

        protected void OnDrawGizmos()
        {
        }
    }
}
