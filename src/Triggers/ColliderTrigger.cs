/*
 * Does the inherited trigger actions when a 2D collider enters this object's trigger and undoes
 * them when it leaves. If colliderToEval is set, only that collider counts.
 */
using UnityEngine;
using CustomLibrary;

namespace Triggers {
    [AddComponentMenu("Triggers and actions/Triggers/Collider Trigger"),
    DisallowMultipleComponent,
    RequireComponent(typeof(Collider2D))]
    public class ColliderTrigger : AbstractTrigger
    {
        [Header("Trigger settings")]
        public Collider2D colliderToEval;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // With no collider assigned, any collider entering or leaving fires the actions or
            // undoes them.
            if (colliderToEval == null)
            {
                DoActions();
                return;
            }
            
            if (other == colliderToEval) {
                DoActions();
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (colliderToEval == null) {
                UndoActions();
                return;
            }
            
            if (other == colliderToEval) {
                UndoActions();
            }
        }
    }
}
