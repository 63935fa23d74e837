/*
 * Switches a character between animated and physics-driven states. Activating turns off the
 * Animator, tells every joint found under this object to activate, swaps which collider set is
 * enabled and starts a coroutine that throws a few random impulses at configured body parts.
 * Deactivating reverses the swap and re-enables animation, while stopping disables the Animator
 * and both collider sets. Joints are gathered once in Awake, and Start applies the starting state
 * before Initialize pushes per-joint settings. Every physics step, each joint also gets an extra
 * force scaled from gravity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    [SerializeField]
    private Animator _animator = null;
    [SerializeField]
    private bool _startInRagdoll = false;
    [SerializeField]
    private float _depenetrationVelocity = 1.0f;
    /// <summary>
    /// Enabled while animated and disabled in ragdoll, the opposite of _activatedColliders.
    /// </summary>
    [SerializeField]
    private List<Collider> _deactivatedColliders = null;
    /// <summary>
    /// Enabled only in ragdoll; the context menu item fills it from the colliders on the joint
    /// objects.
    /// </summary>
    [SerializeField]
    [ContextMenuItem("Pull from ragdoll joints", "PullJointColliders")]
    private List<Collider> _activatedColliders = null;
    [Header("Add forces after entering ragdoll")]
    [SerializeField]
    private int _maxHits = 4;
    /// <summary>
    /// Scales the extra gravity force added in FixedUpdate; 0 adds nothing.
    /// </summary>
    [SerializeField]
    private float _gravityModifier = 0;
    [SerializeField]
    private bool _updateForces = false;
    [SerializeField]
    private float _activateForce = 4.0f;
    [SerializeField]
    private float _activateTorque = 4.0f;
    [SerializeField]
    private float _timeBetweenHits = 0.1f;
    [SerializeField]
    private List<RagdollForces> _activateForces = null;

    private List<IRagdollJoint> joints = new List<IRagdollJoint>();

    private void Awake()
    {
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>();
        }

        // Passing true includes inactive children, so joints on disabled objects also receive
        // every state call.
        GetComponentsInChildren(true, joints);
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < joints.Count; i++)
        {
            // Runs in every state, not only in ragdoll; with Physics.gravity at (0,-9.81,0) and a
            // modifier of 0.5, each body gets (0,-4.905,0) added per step.
            joints[i].Rigidbody.AddForce(Physics.gravity * _gravityModifier);
        }
    }

    private void PullJointColliders()
    {
        GetComponentsInChildren(true, joints);
        List<Collider> colliders = new List<Collider>();
        // The cast means each joint must be a MonoBehaviour, otherwise the loop throws
        // InvalidCastException.
        foreach (MonoBehaviour joint in joints)
        {
            // GetComponents refills the same list for each joint, and the Contains check keeps a
            // collider from being added twice.
            joint.GetComponents(colliders);
            colliders.ForEach((Collider c) =>
            {
                if (!_activatedColliders.Contains(c))
                {
                    _activatedColliders.Add(c);
                }
            });
        }
        // Drops references to colliders that have since been destroyed.
        _activatedColliders.RemoveAll(c => c == null);
    }

    void Start()
    {
        if (_startInRagdoll)
        {
            ActivateRagdoll();
        }
        else
        {
            DeactivateRagdoll();
        }
        // Initialize runs after the starting state has been applied to joints and colliders.
        Initialize();
    }

    public void Initialize()
    {
        joints.ForEach(j =>
        {
            j.Initialize();
            j.SetUpdateForces(_updateForces);
            j.Rigidbody.maxDepenetrationVelocity = _depenetrationVelocity;
        });
    }

    public void ActivateRagdoll()
    {
        if (_animator != null)
        {
            _animator.enabled = false;
        }
        joints.ForEach(j => j.ActivateRagdoll());
        _activatedColliders.ForEach(c => c.enabled = true);
        _deactivatedColliders.ForEach(c => c.enabled = false);
        // Each call starts its own coroutine, so repeated activations can throw impulses from
        // several routines at once.
        StartCoroutine(HitRoutine());
    }

    private System.Collections.IEnumerator HitRoutine()
    {
        List<int> hits = new List<int>(_activateForces.Count);
        for (int i = 0; i < _activateForces.Count; i++)
        {
            hits.Add(i);
        }

        // Reorders the indices with a comparer that returns -1, 0 or 1 at random, so a different
        // subset of forces is chosen on each activation.
        hits.Sort((int a, int b) => (UnityEngine.Random.Range(-1, 2)));

        // With 6 forces and _maxHits 4, four impulses are thrown, each followed by a wait of
        // _timeBetweenHits, 0.4 s in total at the default 0.1.
        for(int i = 0; i < _maxHits && i < hits.Count; i++)
        {
            _activateForces[hits[i]].Hit(transform, _activateForce, _activateTorque);

            yield return new WaitForSeconds(_timeBetweenHits);
        }
    }

    public void DeactivateRagdoll()
    {
        if (_animator != null)
        {
            _animator.enabled = true;
        }
        joints.ForEach(j => j.DeactivateRagdoll());
        _activatedColliders.ForEach(c => c.enabled = false);
        _deactivatedColliders.ForEach(c => c.enabled = true);
        // Resets the hit flags so the gizmos show every force as green again.
        _activateForces.ForEach(f => f.Clear());
    }

    public void StopRagdoll()
    {
        if (_animator != null)
        {
            _animator.enabled = false;
        }
        joints.ForEach(j => j.StopRagdoll());
        _activatedColliders.ForEach(c => c.enabled = false);
        // Unlike the other two states, this leaves both collider sets disabled.
        _deactivatedColliders.ForEach(c => c.enabled = false);
    }

    [Serializable]
    public class RagdollForces
    {
        [SerializeField]
        private TransformSocket _socket;
        [SerializeField]
        private Vector3 _position;
        [SerializeField]
        private float _positionVariation;
        [SerializeField]
        private Vector3 _vector;
        [SerializeField]
        private float _vectorVariation;
        [SerializeField]
        private float _torque;

        /// <summary>
        /// Set by Hit and cleared by Clear; DrawGizmos only reads it to pick a colour.
        /// </summary>
        private bool _hit;

        public float Y
        {
            get { return _socket.GetTransform().position.y; }
        }

        public float X
        {
            // Returns the local offset's x, while Y returns the socket's world height.
            get { return _position.x; }
        }

        public void Clear()
        {
            _hit = false;
        }

        public void Hit(Transform transform, float force, float torque)
        {
            Transform target = _socket.GetTransform();
            // Without a socket transform or a Rigidbody on it, the hit does nothing and _hit stays
            // false.
            if (target == null)
            {
                return;
            }

            Rigidbody body = target.GetComponent<Rigidbody>();
            if (body == null)
            {
                return;
            }

            _hit = true;

            // Direction and point are jittered in the target's local space, then converted to
            // world space. The direction is normalized, so only force sets the size: _vector
            // (0,0,1) with no variation and force 4 gives an impulse of 4 along the target's
            // forward axis.
            body.AddForceAtPosition(
                target.TransformVector(_vector + UnityEngine.Random.insideUnitSphere * _vectorVariation).normalized * force,
                target.TransformPoint(_position + UnityEngine.Random.insideUnitSphere * _positionVariation),
                ForceMode.Impulse);
            // Replaces any existing angular velocity rather than adding to it; _torque 2 with
            // torque 4 spins the body at 8 rad/s about world up.
            body.angularVelocity = Vector3.up * _torque * torque;
        }

        public void DrawGizmos(Transform transform)
        {
            // Red marks forces hit since the last Clear. The ray shows the unjittered direction at
            // length 2, and the spheres show the position and direction variation radii.
            Gizmos.color = _hit ? Color.red : Color.green;
            Transform target = _socket.GetTransform();
            if (target == null) return;
            Vector3 point = target.TransformPoint(_position);
            Vector3 vector = target.TransformVector(_vector).normalized * 2.0f;
            Gizmos.DrawRay(point, vector);
            Gizmos.DrawWireSphere(point, _positionVariation);
            Gizmos.DrawWireSphere(point + vector, _vectorVariation);
        }
    }
}
