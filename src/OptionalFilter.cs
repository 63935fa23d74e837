/*
 * Serializable optional Filter reference; IsValid requires both the use flag and an assigned
 * filter.
 */
using UnityEngine;

[System.Serializable]
public class OptionalFilter
{
    [SerializeField] private bool _useValue;
    [SerializeField] private Filter _value;

    public bool UseValue => _useValue;

    public bool IsValid => _useValue && _value != null;

    public Filter Value => _value;
}
