/*
 * Serializable optional Zone reference; IsValid is true only when the use flag is set and a zone
 * is assigned.
 */
using UnityEngine;

[System.Serializable]
public class OptionalZone 
{
    [SerializeField] private bool _useValue;
    [SerializeField] private Zone _value;

    public bool UseValue => _useValue;

    public bool IsValid => _useValue && _value != null;

    public Zone Value => _value;
}
