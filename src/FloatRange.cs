using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>A range of floats set in the inspector.</summary>
[Serializable]
public struct FloatRange
{
    [SerializeField] private float _min;
    [SerializeField] private float _max;

    public FloatRange(float min, float max)
    {
        _min = min;
        _max = max;
    }

    // The value at t (0 = min, 1 = max).
    public float GetValue(float t)
    {
        return Mathf.Lerp(_min, _max, t);
    }

    public float ChooseRandom()
    {
        return Random.Range(_min, _max);
    }
}
