using UnityEngine;

/// <summary>
/// Defines an effect that can be used by the FXManager
/// </summary>
public interface IFx {
    /// <summary>
    /// An effect that FXManager can ground or make follow a transform.
    /// </summary>
    void setGrounded();
    void assignFollowObject(Transform follow);
}
