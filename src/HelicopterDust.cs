/*
 * Drives dust particle emission under each helicopter blade. Emission grows as the blade socket
 * gets closer to this object and is scaled by a shared rate that landing fades to 0 and liftoff
 * raises back to 1. Start spawns one dust system per blade and chains every blade's SetRate into a
 * single delegate, so one call sets all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Retro;

public class HelicopterDust : MonoBehaviour, IHelicopterLander
{
    [Serializable]
    public class Blade
    {
        public TransformSocket  socket;

        [ObjectFactoryPrototype]
        public string           dustPrototype;
        public float            cutoffDistance;
        public AnimationCurve   curve;

        private ParticleSystem  _dust;
        private Transform       _baseTransform;
        private Transform       _transform;
        private ParticleSystem.EmissionModule _emission;
        private float           _maxEmissionRate;

        public float Rate
        {
            get;
            set;
        }

        public void Initialize(Transform transform)
        {
            _dust = ObjectFactory.Prefetch(dustPrototype)
                .Parent(transform)
                .LocalPosition(Vector3.zero)
                .LookAtVector(Vector3.up)
                .Spawn()
                .GetComponent<ParticleSystem>();

            _transform = socket.GetTransform(null);
            _baseTransform = transform;

            _emission = _dust.emission;
            // The prefab's constant rate is kept as the ceiling that the curve and Rate scale.
            _maxEmissionRate = _emission.rateOverTime.constant;
        }

        public void Update()
        {
            if(_transform == null)
            {
                return;
            }

            // E.g. cutoffDistance 10 and a socket 2.5 away gives InverseLerp 0.75, which is passed
            // through the curve and multiplied by Rate and the maximum; at or beyond the cutoff
            // the curve input is 0.
            _emission.rateOverTime = curve.Evaluate(Mathf.Clamp01(Mathf.InverseLerp(cutoffDistance, 0.0f, (_transform.position - _baseTransform.position).magnitude))) * Rate * _maxEmissionRate;
        }

        public void SetRate(float rate)
        {
            Rate = rate;
        }
    }

    [SerializeField]
    private List<Blade>     _blades;

    private UnityAction<float> _rateSetter;

    void Start()
    {
        for (int i = 0; i < _blades.Count; ++i)
        {
            _blades[i].Initialize(transform);
            _rateSetter += _blades[i].SetRate;
        }

        // Blades start at full rate.
        _rateSetter.Invoke(1.0f);
    }

    void Update()
    {
        for(int i = 0; i < _blades.Count; ++i)
        {
            _blades[i].Update();
        }
    }

    public void OnHelicopterLanded()
    {
        // The first blade's Rate stands for all of them, since the shared delegate sets every
        // blade to the same value.
        float start = _blades[0].Rate;

        // Landing and liftoff use the same tween key, and each starts from the current rate, so a
        // reversal midway continues from the partial value; landing takes 1 s, liftoff 0.25 s.
        RetroTween.Single(this, "land").Tween((t) =>
        {
            _rateSetter.Invoke(Mathf.Lerp(start, 0.0f, t));
        }, 1.0f)
        .Then()
        .Execute();
    }

    public void OnHelicopterLiftoff()
    {
        float start = _blades[0].Rate;

        RetroTween.Single(this, "land").Tween((t) =>
        {
            _rateSetter.Invoke(Mathf.Lerp(start, 1.0f, t));

        }, 0.25f)
        .Then()
        .Execute();
    }
}
