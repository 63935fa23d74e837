/*
 * Serializable Interval paired with a flag that tells callers whether to use it.
 */
using UnityEngine;

[System.Serializable]
public class OptionalInterval
{
    [SerializeField] private bool _useValue;
    [SerializeField] private Interval _value;

    public bool UseValue => _useValue;
    public Interval Value => _value;
}
