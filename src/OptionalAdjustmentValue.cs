/*
 * Serializable AdjustmentValue paired with a flag that tells callers whether to use it.
 */
using UnityEngine;

[System.Serializable]
public class OptionalAdjustmentValue
{
    [SerializeField] private bool _useValue;
    [SerializeField] private AdjustmentValue _value;

    public bool UseValue => _useValue;
    public AdjustmentValue Value => _value;
}
