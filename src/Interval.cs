using System;
using UnityEngine;

/// <summary>A range of numbers between two bounds, each bound included or not as its topology says.</summary>
[Serializable]
public struct Interval
{
    public enum TopologyType
    {
        Closed,
        Open,
        LeftOpen,
        RightOpen
    }

    [SerializeField] private TopologyType _topology;
    [SerializeField] private float _min;
    [SerializeField] private float _max;

    public Interval(TopologyType topology, float min, float max)
    {
        _topology = topology;
        _min = min;
        _max = max;
    }

    private bool IncludesMin => _topology == TopologyType.Closed || _topology == TopologyType.RightOpen;
    private bool IncludesMax => _topology == TopologyType.Closed || _topology == TopologyType.LeftOpen;

    public bool Contains(float value)
    {
        return (IncludesMin ? value >= _min : value > _min)
            && (IncludesMax ? value <= _max : value < _max);
    }

    /// <summary>The value at position t (0 = lower bound, 1 = upper bound).</summary>
    public float SampleFloat(float t)
    {
        return Mathf.Lerp(_min, _max, t);
    }

    public int SampleInteger()
    {
        return SampleInteger(UnityEngine.Random.value);
    }

    /// <summary>The integer of the interval at position t, each integer of it taking an equal share of [0, 1].</summary>
    public int SampleInteger(float t)
    {
        int low = Mathf.CeilToInt(_min);
        if (!IncludesMin && low == _min)
        {
            low++;
        }

        int high = Mathf.FloorToInt(_max);
        if (!IncludesMax && high == _max)
        {
            high--;
        }

        if (high <= low)
        {
            return low;
        }

        return Mathf.Min(low + Mathf.FloorToInt(Mathf.Clamp01(t) * (high - low + 1)), high);
    }
}
