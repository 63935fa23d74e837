/*
 * Keeps a rigidbody bone kinematic while animation moves it, then hands it to physics with that
 * motion. While force tracking is on, each physics step derives linear and angular velocity from
 * how the transform moved since the previous step. ActivateRagdoll gives those velocities to the
 * rigidbody. DeactivateRagdoll snaps the bone back to the local pose captured in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RagdollJoint : MonoBehaviour, IRagdollJoint
{
    public Rigidbody Rigidbody
    {
        get { return _rigidbody; }
    }

    protected Rigidbody _rigidbody;
    private bool _updateForces = false;
    private Quaternion lastRotation;
    private Vector3 lastPosition;
    private Vector3 rotationVelocity;
    private Vector3 positionVelocity;
    private Vector3 startPosition;
    private Quaternion startRotation;

    private void Awake()
    {
        lastRotation = transform.rotation;
        lastPosition = transform.position;
        startPosition = transform.localPosition;
        startRotation = transform.localRotation;
    }

    private void OnEnable()
    {
        _rigidbody = GetComponent<Rigidbody>();
        // The body stays kinematic until ActivateRagdoll, so only the transform moves it.
        _rigidbody.isKinematic = true;
    }

    private void FixedUpdate()
    {
        if (_updateForces)
        {
            positionVelocity = (transform.position - lastPosition) / Time.deltaTime;
            Quaternion diff = Quaternion.identity;
            // Only the swing of the up axis is measured, so twist around that axis adds no angular
            // velocity.
            diff.SetFromToRotation(lastRotation * Vector3.up, transform.rotation * Vector3.up);
            Vector3 e = diff.eulerAngles;
            // DeltaAngle maps each 0–360 euler angle into -180–180; for example, 350 becomes -10,
            // so a small backward turn isn't read as a near-full spin.
            rotationVelocity = new Vector3(Mathf.DeltaAngle(0f, e.x), Mathf.DeltaAngle(0f, e.y), Mathf.DeltaAngle(0f, e.z)) * Mathf.Deg2Rad / Time.deltaTime;

            lastRotation = transform.rotation;
            lastPosition = transform.position;
        }
    }

    public void Initialize()
    {
        Joint joint = GetComponent<Joint>();
        if (joint != null)
        {
            Rigidbody connected = joint.connectedBody;
            // Clearing and reassigning the same connected body makes the joint set itself up again
            // against the current poses.
            joint.connectedBody = null;
            joint.connectedBody = connected;
        }
    }

    public void ActivateRagdoll()
    {
        _rigidbody.isKinematic = false;
        // Without tracking, the stored velocities were never refreshed, so they are not applied.
        if (_updateForces)
        {
            _rigidbody.velocity = positionVelocity;
            _rigidbody.angularVelocity = rotationVelocity;
        }
    }

    public void DeactivateRagdoll()
    {
        // Unlike StopRagdoll, this restores the Awake pose rather than freezing the bone where it
        // lies.
        transform.localPosition = startPosition;
        transform.localRotation = startRotation;
        if (_rigidbody != null)
        {
            _rigidbody.isKinematic = true;
        }
    }

    public void StopRagdoll()
    {
        if (_rigidbody != null)
        {
            _rigidbody.isKinematic = true;
        }
    }

    public void SetUpdateForces(bool update)
    {
        _updateForces = update;
    }
}
