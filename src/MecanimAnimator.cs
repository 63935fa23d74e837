using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the animators driven by a Mecanim Animator: waits for its state events and turns the model to face a direction.</summary>
public abstract class MecanimAnimator : MonoBehaviour, IAnimationStateMessage
{
    protected Animator _animator;

    private AnimationEventRouter _eventRouter;

    private readonly HashSet<string> _raisedStateEvents = new HashSet<string>();

    public bool ActiveAndEnabled
    {
        get { return enabled && gameObject.activeInHierarchy; }
    }

    protected virtual void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        if (_animator != null && _animator.gameObject != gameObject)
        {
            _eventRouter = _animator.GetComponent<AnimationEventRouter>();
        }
    }

    public void OnMechanimEvent(string eventName)
    {
        _raisedStateEvents.Add(eventName);
    }

    /// <summary>Waits until the animator raises the named state event (to this component, or to the router on the animator's object), or at most timeout seconds.</summary>
    protected IEnumerator WaitForStateEvent(string eventName, float timeout)
    {
        _raisedStateEvents.Remove(eventName);
        if (_eventRouter != null)
        {
            _eventRouter.RegisterEvent(eventName, () => OnMechanimEvent(eventName));
        }

        float elapsed = 0f;
        while (!_raisedStateEvents.Remove(eventName) && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>Turns this transform about the vertical axis to face the direction, at fullTurnSpeed turns per second.</summary>
    protected virtual IEnumerator FaceDirectionRoutine(Vector3 targetDirection, float fullTurnSpeed)
    {
        return FaceDirectionRoutine(transform, targetDirection, fullTurnSpeed);
    }

    protected IEnumerator FaceDirectionRoutine(Transform target, Vector3 targetDirection, float fullTurnSpeed)
    {
        Vector3 flatDirection = new Vector3(targetDirection.x, 0f, targetDirection.z);
        if (flatDirection.sqrMagnitude < 0.0001f)
        {
            yield break;
        }

        Quaternion targetRotation = Quaternion.LookRotation(flatDirection, Vector3.up);
        while (Quaternion.Angle(target.rotation, targetRotation) > 0.1f)
        {
            target.rotation = Quaternion.RotateTowards(target.rotation, targetRotation, fullTurnSpeed * 360f * Time.deltaTime);
            yield return null;
        }

        target.rotation = targetRotation;
    }
}
