/*
 * Relays every animation event to each IAnimationRouterTarget under a configured root object. It
 * also holds named one-shot callbacks that run once when OnMechanimEvent receives their name.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public interface IAnimationRouterTarget
{
    void AnimationEvent(string eventName);
}

public class AnimationEventRouter : MonoBehaviour, IAnimationStateMessage
{
    private List<IAnimationRouterTarget> _targets = new List<IAnimationRouterTarget>();
    [SerializeField]
    private GameObject _targetBase;
    [SerializeField]
    private bool _debug;
    private Dictionary<string, UnityAction> events = new Dictionary<string, UnityAction>();

    void Awake()
    {
        // Collected once, including inactive children, so targets added under the root later are
        // never reached.
        _targetBase.GetComponentsInChildren<IAnimationRouterTarget>(true, _targets);
    }

    public void AnimationEvent(string eventName)
    {
        for (int i = 0; i < _targets.Count; i++)
            _targets[i].AnimationEvent(eventName);


        if (_debug)
            Debug.LogFormat("Caught animation event {0}", eventName);
    }

    public void RegisterEvent(string name, UnityAction action)
    {
        UnityAction internalEvent = null;
        // Repeat registrations under one name are combined into a single delegate and all run, in
        // registration order.
        if (events.TryGetValue(name, out internalEvent))
            events[name] = internalEvent + action;
        else
            events.Add(name, action);
    }

    public void OnMechanimEvent(string eventName) {
        UnityAction internalEvent = null;

        if (events.TryGetValue(eventName, out internalEvent)) {
            Debug.Log(eventName);
            internalEvent.Invoke();
            // Removal after invoking makes each registration one-shot; a callback that registers
            // the same name again during the invoke is removed too.
            events.Remove(eventName);
        }
    }
}
