using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>A range of ints set in the inspector.</summary>
[Serializable]
public struct IntRange
{
    [SerializeField] private int _min;
    [SerializeField] private int _max;

    public IntRange(int min, int max)
    {
        _min = min;
        _max = max;
    }

    public int Min { get { return _min; } }
    public int Max { get { return _max; } }

    // The value at t (0 = min, 1 = max), not rounded.
    public float GetValue(float t)
    {
        return Mathf.Lerp(_min, _max, t);
    }

    // From min up to but not including max.
    public int ChooseRandom()
    {
        return Random.Range(_min, _max);
    }

    public int ChooseRandomInclusive()
    {
        return Random.Range(_min, _max + 1);
    }
}
