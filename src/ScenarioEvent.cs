/*
 * Base component for a scenario trigger: while enabled it gathers condition, execute and cleanup
 * components from its own GameObject and runs them in TryExecute. StartListeners is reached from
 * Initialize, or from OnEnable once the Initializer has started; subclasses extend it to hook
 * their triggers, and it may call TryExecute at once. Execute listeners run only when every
 * condition passes, cleanup runs either way, and by default a successful run disables the
 * component, which clears the lists and stops listeners.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class ScenarioEvent : MonoBehaviour, IInitializable, ISavable
{
    [SerializeField]
    private bool _tryExecuteOnEnable;

    private List<IScenarioEventCondition> _conditions = new List<IScenarioEventCondition>();
    private List<IScenarioEventExecuteListener> _executeListeners = new List<IScenarioEventExecuteListener>();
    private List<IScenarioEventCleanupListener> _cleanupListeners = new List<IScenarioEventCleanupListener>();

    [SerializeField]
    private bool _disableAfterExecute = true;

    public string SaveClassName
    {
        // Adding the GameObject name keeps several events of the same type apart in save data.
        get { return string.Format("{0}.{1}", GetType().Name, name); }
    }

    void Awake()
    {
        Initializer.Register(this, InitializerOrder.ScenarioEvent);
    }

    public virtual void Initialize()
    {
        if (enabled)
        {
            StartListeners();
        }
    }

    protected virtual void OnEnable()
    {
        // The lists are refilled on each enable, so components added or removed while disabled are
        // picked up.
        GetComponents(_conditions);
        GetComponents(_executeListeners);
        GetComponents(_cleanupListeners);

        if (_executeListeners.Count == 0)
        {
            Debug.LogWarningFormat(this, "No active ScenarioActions found in {0}", name);
        }

        if (Initializer.IsStarted)
        {
            StartListeners();
        }
    }

    protected virtual void OnDisable()
    {
        _conditions.Clear();
        _executeListeners.Clear();
        _cleanupListeners.Clear();
        StopListeners();
    }

    protected virtual void StartListeners()
    {
        if (_tryExecuteOnEnable)
        {
            TryExecute();
        }
    }

    protected virtual void StopListeners()
    {
    }

    /// <summary>
    /// Every listener's execute call runs before any completion call, so completion handlers see
    /// all execute effects.
    /// </summary>
    public virtual void TryExecute()
    {
        var canExecute = true;
        for (int i = 0; i < _conditions.Count; i++)
        {
            if (!_conditions[i].ScenarioEventCanExecute())
            {
                canExecute = false;
                break;
            }
        }

        if (canExecute)
        {
            for (int i = 0; i < _executeListeners.Count; i++)
            {
                _executeListeners[i].OnMyScenarioEventExecute();
            }

            for (int i = 0; i < _executeListeners.Count; i++)
            {
                _executeListeners[i].OnMyScenarioEventExecuteCompleted();
            }

        }

        for (int i = 0; i < _cleanupListeners.Count; i++)
        {
            _cleanupListeners[i].OnMyScenarioEventCleanup();
        }

        if (canExecute && _disableAfterExecute)
        {
            enabled = false;
        }
    }

}
