using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Tells listeners when the particle systems of an effect have finished: each named system, and all of them.</summary>
public class ParticleHandler : MonoBehaviour
{
    // a system counts as finished once it has stopped playing, or at the latest this many seconds after the effect started
    [SerializeField] private float _maxLifetime = 5f;

    public UnityEvent onParticlesComplete = new UnityEvent();

    private readonly List<ParticleSystem> _systems = new List<ParticleSystem>();
    private readonly HashSet<ParticleSystem> _finished = new HashSet<ParticleSystem>();
    private readonly Dictionary<string, UnityAction> _completionListeners = new Dictionary<string, UnityAction>();
    private readonly List<string> _completedNames = new List<string>();
    private float _elapsed;
    private bool _complete;

    private void OnEnable()
    {
        GetComponentsInChildren(true, _systems);
        _finished.Clear();
        _elapsed = 0f;
        _complete = false;
    }

    /// <summary>Calls the action once the systems named systemName have finished; false if the effect has no system of that name.</summary>
    public bool AddCompletionListener(string systemName, UnityAction action)
    {
        bool found = false;
        bool running = false;
        for (int i = 0; i < _systems.Count; i++)
        {
            if (_systems[i].gameObject.name == systemName)
            {
                found = true;
                running |= !_finished.Contains(_systems[i]);
            }
        }

        if (!found)
        {
            return false;
        }

        if (!running)
        {
            action();
            return true;
        }

        UnityAction listeners;
        _completionListeners[systemName] = _completionListeners.TryGetValue(systemName, out listeners) ? listeners + action : action;
        return true;
    }

    public void RemoveCompletionListener(string systemName, UnityAction action)
    {
        UnityAction listeners;
        if (_completionListeners.TryGetValue(systemName, out listeners))
        {
            listeners -= action;
            if (listeners == null)
            {
                _completionListeners.Remove(systemName);
            }
            else
            {
                _completionListeners[systemName] = listeners;
            }
        }
    }

    private void Update()
    {
        if (_complete)
        {
            return;
        }

        _elapsed += Time.deltaTime;
        for (int i = 0; i < _systems.Count; i++)
        {
            if (_elapsed >= _maxLifetime || !_systems[i].isPlaying)
            {
                _finished.Add(_systems[i]);
            }
        }

        _completedNames.Clear();
        foreach (var entry in _completionListeners)
        {
            if (_systems.TrueForAll(s => s.gameObject.name != entry.Key || _finished.Contains(s)))
            {
                _completedNames.Add(entry.Key);
            }
        }

        for (int i = 0; i < _completedNames.Count; i++)
        {
            UnityAction listeners = _completionListeners[_completedNames[i]];
            _completionListeners.Remove(_completedNames[i]);
            listeners();
        }

        if (_finished.Count >= _systems.Count)
        {
            _complete = true;
            onParticlesComplete.Invoke();
        }
    }
}
