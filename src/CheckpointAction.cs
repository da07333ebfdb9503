/*
 * Connects a checkpoint to the trigger/action system, so firing the attached trigger saves that
 * checkpoint and returns whether the save succeeded.
 */
using UnityEngine;
using CustomLibrary;
using Triggers;

[RequireComponent(typeof(AbstractTrigger))]
[DisallowMultipleComponent]
[AddComponentMenu("Triggers and actions/Actions/Checkpoint action")]
public class CheckpointAction : AbstractAction
{
    public CheckpointController checkpoint;

    public override bool DoAction(bool quick = false)
    {
        return checkpoint.SaveCheckpoint();
    }
}
