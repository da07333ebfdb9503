/*
 * Fires its trigger actions when an object tagged Player enters, then either removes itself or
 * hides and returns after respawn seconds. The taken flag blocks repeated pickups until ReEnable
 * clears it.
 */
using UnityEngine;

namespace Triggers {
    [AddComponentMenu("Triggers and actions/Triggers/Pick up trigger")]
    public class PickUpTrigger : AbstractTrigger
    {
        private bool taken;
        public int respawn;
        public bool useAnimations;

        private void OnTriggerEnter2D(Collider2D other) {
            if (!taken && other.CompareTag("Player")) {
                DoActions();
            }
        }

        public override void DoActions() {
            base.DoActions();
            taken = true;
            PickAndDisable();
        }

        private void PickAndDisable() {
            // A respawn of zero or less means a single pickup. Without animations the object is
            // destroyed; with them only the TakeItem animation trigger is set.
            if (respawn <= 0) {
                if (!useAnimations) {
                    Destroy(gameObject);
                }
                else {
                    GetComponent<Animator>().SetTrigger("TakeItem");
                }
            } else {
                if (useAnimations) {
                    GetComponent<Animator>().SetTrigger("TakeItem");
                } else {
                    gameObject.SetActive(false);
                }
                // For example, a respawn of 3 calls ReEnable three seconds later, which
                // reactivates the object and clears taken.
                Invoke(nameof(ReEnable), respawn);
            }
        }

        private void ReEnable() {
            gameObject.SetActive(true);
            taken = false;
            if (useAnimations) {
                GetComponent<Animator>().SetTrigger("RenableItem");
            }
        }
    }
}
