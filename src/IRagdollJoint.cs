using UnityEngine;

/// <summary>One rigid body of a ragdoll, switched between animated and physical.</summary>
public interface IRagdollJoint
{
    Rigidbody Rigidbody { get; }
    void Initialize();
    void SetUpdateForces(bool update);
    void ActivateRagdoll();
    void DeactivateRagdoll();
    void StopRagdoll();
}
