/*
 * Reads the health of the ILifeform on the same object every frame. It does the trigger actions
 * while that value is strictly above or below threshold, depending on comparison, and undoes them
 * once the comparison stops holding.
 */
using CustomLibrary;
using UnityEngine;

namespace Triggers
{
    public enum Comparator
    {
        GreaterThan,
        LessThan
    }

    [AddComponentMenu("Triggers and actions/Triggers/Lifeform Trigger"),
        RequireComponent(typeof(ILifeform))]
    public class LifeformTrigger : AbstractTrigger
    {
        [Header("Trigger settings")] public Comparator comparison;

        public float threshold;
        private bool thresholdReached;
        private ILifeform lifeform;

        public override void Start() {
            lifeform = GetComponent<ILifeform>();
            base.Start();
        }

        private void Update() {
            // A modifier of 0 changes nothing and returns the current health.
            ValidateThreshold(lifeform.SetLifePoints(0, DamageType.None));
        }

        private void ValidateThreshold(float currentHealth) {
            thresholdReached = false;
            switch (comparison) {
                case Comparator.GreaterThan:
                    // The comparisons are strict: with threshold 50 and GreaterThan, a health of
                    // 50 does not count but 50.1 does.
                    thresholdReached = currentHealth > threshold;
                    break;
                case Comparator.LessThan:
                    thresholdReached = currentHealth < threshold;
                    break;
                default:
                    break;
            }
            // Only a change of state calls DoActions or UndoActions, so the actions fire once per
            // crossing rather than every frame.
            if (thresholdReached && !actionsEnabled) {
                DoActions();
            } else if (!thresholdReached && actionsEnabled) {
                UndoActions();
            }
        }
    }
}
