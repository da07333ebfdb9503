/*
 * Fires its trigger actions when an item from the linked spawner enters the socket, and ties quick
 * mode and activation to that spawner. Start gives the spawner a reference to this trigger.
 * DoActions respawns through the spawner and activates it at the socket position before the base
 * actions run. UndoActions deactivates it. itemAttached holds whether DoActions ran more recently
 * than UndoActions.
 */
using UnityEngine;
using CustomLibrary;

namespace Triggers {
    [AddComponentMenu("Triggers and actions/Triggers/Sphere socket trigger")]
    public class SphereSocketTrigger : AbstractTrigger
    {
        public AudioClip[] audioClips;

        public bool itemAttached { get; private set; }

        // Prepare synchronization between the rune and the SphereSocket
        public ItemsSpawnerController linkToController;

        public override void Start() {
            linkToController.trigger = this;
            base.Start();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // In quick mode entering items are ignored, and an item counts only if its
            // PoolController equals linkToController.
            if (!quickMode){
                IGameItem sphere = other.GetComponent<IGameItem>();
                if (sphere != null && sphere.PoolController.Equals(linkToController))
                {
                    DoActions();
                }
            }
            
        }

        public override void EnableQuickMode()
        {
            base.EnableQuickMode();
            // Quick mode also sets the spawner's startSpawningDisabled flag, and DisableQuickMode
            // clears it again.
            linkToController.startSpawningDisabled = true;
        }

        public override void DisableQuickMode()
        {
            base.DisableQuickMode();
            linkToController.startSpawningDisabled = false;
        }

        public override void DoActions() // Super dependant of TheBlob
        {
            // Needs an AudioSource and at least two clips: index 0 plays on attach and index 1 on
            // detach.
            GetComponent<AudioSource>().PlayOneShot(audioClips[0]);
            linkToController.Spawn(false);
            linkToController.HandleActivation(transform.position, quickMode);
            itemAttached = true;
            base.DoActions();
        }

        public override void UndoActions() // Super dependant of TheBlob
        {
            // The clip, the deactivation and the itemAttached change all happen before
            // base.UndoActions, so they run even when the base returns early.
            GetComponent<AudioSource>().PlayOneShot(audioClips[1]);
            linkToController.HandleDeactivation();
            itemAttached = false;
            base.UndoActions();
        }

        private void OnDrawGizmos()
        {
        }
    }
}
