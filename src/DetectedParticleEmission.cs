using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Switches the emission of its particle systems on or off, depending on whether the parent
/// Detectable is seen by the human player. It is pooled, so spawn and recycle reset its state.
/// </summary>
public class DetectedParticleEmission : MonoBehaviour, ISpawnable
{
    [SerializeField]
    private List<ParticleSystem>    _particleSystems;

    private Detectable              _detectable;

    private bool                    _initialized = false;
    private bool                    _isDirty = false;
    private bool                    _detected = false;

    private float                   _particleRate = 0;
    private float                   ParticleRate
    {
        get
        {
            return _particleRate;
        }
        set
        {
            // _isDirty forces a write even when the rate is unchanged, so systems just collected
            // by Add get the current on/off state.
            if(_particleRate != value || _isDirty)
            {
                foreach(ParticleSystem system in _particleSystems)
                {
                    var emission = system.emission;
                    // Only on/off is applied: any positive rate enables emission and zero disables
                    // it.
                    emission.enabled = value > 0;
                }

                _particleRate = value;
                _isDirty = false;
            }
        }
    }

    public void OnSpawn()
    {
        // Set our re-emission rate to what it is (due to reuse), so that we don't emit when not supposed to
        if(!_initialized)
        {
            // Runs only when no detectable has bound since the last recycle, so the object
            // defaults to emitting.
            ParticleRate = 1.0f;
        }
    }

    public void OnRecycle()
    {
        // With this cleared, Update stops driving emission until SetDetectable binds again.
        _initialized = false;
    }

    void Awake()
    {
        _initialized = false;
        if (_particleSystems == null) _particleSystems = new List<ParticleSystem>();

        Detectable detectable = GetComponentInParent<Detectable>();

        // Find the detectable and set it accordingly
        SetDetectable(detectable);
    }

    void Start()
    {
        // Set our re-emission rate to what it is (due to reuse), so that we don't emit when not supposed to
        if (!_initialized)
        {
            ParticleRate = 1.0f;
        }
    }

    public void Add(GameObject gameObject)
    {
        // Find all particle emissions we haven't already cached
        HashSet<ParticleSystem> emitters = new HashSet<ParticleSystem>(_particleSystems);
        // Passing true includes inactive children.
        ParticleSystem[] currentEmitters = gameObject.GetComponentsInChildren<ParticleSystem>(true);

        foreach (ParticleSystem newEmitter in currentEmitters)
        {
            emitters.Add(newEmitter);
        }

        // Update our list
        _particleSystems.Clear();
        // The set drops emitters that are already cached, but the list order is not kept.
        _particleSystems.AddRange(emitters);

        _isDirty = true;
    }

    public void SetDetectable(Detectable detectable)
    {
        // Unbind previous
        if(_detectable != null)
        {
            _detectable.onBecameDetected -= HandleBecameDetected;
            _detectable.onBecameUndetected -= HandleBecameUndetected;
        }

        _detectable = detectable;

        // Bind current
        if (_detectable != null)
        {
            _detectable.onBecameDetected += HandleBecameDetected;
            _detectable.onBecameUndetected += HandleBecameUndetected;

            // Detection is refreshed before the rate is set, so the first applied rate matches the
            // current state.
            UpdateDetection();
            _initialized = true;
            ParticleRate = (_detected) ? 1.0f : 0.0f;
        }
    }

    public void OnTransformChildrenChanged()
    {
        // Add the whole GameObject (which will collect all new children)
        Add(gameObject);
    }

    private void HandleBecameUndetected()
    {
        UpdateDetection();
    }
    
    private void HandleBecameDetected(IDetectionSource source)
    {
        UpdateDetection();
    }

    private void UpdateDetection()
    {
        // Without a PlayerManager instance, _detected keeps its previous value.
        if (PlayerManager.HasInstance)
        {
            // A null detectable counts as detected, so emission stays on.
            _detected = _detectable == null || (_detectable.IsDetectedBy(PlayerManager.Instance.HumanPlayer) || (_detectable.CellObject != null && _detectable.CellObject.PlayerType == PlayerType.Human));
        }
    }

    void Update()
    {
        // If we're initialized, and our current rate isn't equal to our detection, or we're dirty then we should re-emit
        if (_initialized)
        {
            if (_detected && (ParticleRate != 1.0f || _isDirty))
            {
                ParticleRate = 1.0f;
            }
            else if (!_detected && (ParticleRate != 0.0f || _isDirty))
            {
                ParticleRate = 0.0f;
            }
        }
    }
}
