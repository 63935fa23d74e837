/*
 * Runs a one-shot air support sequence on a pooled object. On spawn it plays the configured sound
 * at the effect origin and books its own recycling on the child router's "FlightComplete"
 * callback. A later "DoAction" animation event raises onEffectStart, spawns the effect prefab and
 * passes it the origin, this object's position and onEffectComplete. The router must be found in
 * Awake before any of this works.
 */
using System;
using Retro;
using UnityEngine;
using UnityEngine.Events;

public class AirSupport : MonoBehaviour, IAnimationRouterTarget, ISpawnable
{
    [SerializeField]
    private string _effect;
    [SerializeField]
    private TransformSocket _effectOrigin;
    [SerializeField]
    [SoundPrototype]
    private string _effectSound;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float _effectVolume = 0.5f;
    private AnimationEventRouter _router;

    public UnityAction onEffectStart;
    public UnityAction onEffectComplete;

    private void Awake ()
    {
        // Looked up once and reused on every spawn of the pooled object; if it is missing, spawns
        // only log warnings and never recycle themselves.
        _router = GetComponentInChildren<AnimationEventRouter>();
        if (_router == null)
            Debug.LogWarningFormat("Missing Animation Event Router on {0}", gameObject);
    }

    public void OnRecycle ()
    {
        
    }

    public void OnSpawn ()
    {
        if (!String.IsNullOrEmpty(_effectSound))
        {
            SoundFactory.Prefetch(_effectSound)
                .SetTransform(_effectOrigin.GetTransform())
                .SetVolume(_effectVolume)
                .Play();
        }

        // The router removes a callback after firing it, so the registration is used up each
        // flight and must be made again on every spawn rather than once in Awake.
        if (_router != null)
            _router.RegisterEvent("FlightComplete", DestroyThis);
        else
            Debug.LogWarningFormat("Missing Animation Event Router on {0}", gameObject);
    }

    public void AnimationEvent (string eventName)
    {
        if (eventName == "DoAction")
        {
            if (onEffectStart != null)
                onEffectStart();

            var origin = _effectOrigin.GetTransform(transform);
            var instance = ObjectFactory.Prefetch(_effect).Spawn().gameObject;
            // If the spawned object has no IAirSupportEffect component, nothing here invokes
            // onEffectComplete.
            if (instance != null)
            {
                var effect = instance.GetComponent<IAirSupportEffect>();
                if (effect != null)
                    effect.ShowEffect(origin, transform.position, onEffectComplete);
            }
            else
                onEffectComplete();
        }
        else
            Debug.LogFormat("Unknown event {0} intercepted", eventName);
    }

    private void DestroyThis ()
    {
        // Returns the object to the pool, which calls OnRecycle, instead of destroying it.
        ObjectFactory.Recycle(gameObject);
    }
}
