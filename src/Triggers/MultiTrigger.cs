/*
 * Each trigger adds itself to triggersToValidate in its Start and calls validateTrigger after it
 * does or undoes its actions. The actions of this trigger then run once every listed trigger is
 * active and are undone when any one stops.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Triggers {
    [AddComponentMenu("Triggers and actions/Triggers/Multi trigger")]
    public class MultiTrigger : AbstractTrigger
    {
        public List<AbstractTrigger> triggersToValidate = new List<AbstractTrigger>();
        public bool valid;

        public bool validateTrigger() {
            // An empty list leaves valid true, so the first call does the actions.
            valid = true;
            foreach (AbstractTrigger trigger in triggersToValidate)
            {
                if (!trigger.actionsEnabled)
                {
                    valid = false;
                    break;
                }
            }

            if (valid && !actionsEnabled){
                base.DoActions();
            } else if (!valid && actionsEnabled) {
                base.UndoActions();
            }

            return valid;
        }

        private void OnDrawGizmos() {
        }
    }
}
