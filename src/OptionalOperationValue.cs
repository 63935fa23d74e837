/*
 * Optional non-negative amount whose sign comes from an operation. The integer views round with
 * Mathf.RoundToInt, which sends halves to the even integer, so 2.5 becomes 2 before any sign is
 * applied.
 */
using UnityEngine;

[System.Serializable]
public struct OptionalOperationValue
{
    [SerializeField] private bool _useValue;
    [SerializeField] private OperationType _operation;
    [SerializeField, NotNegative] private float _value;

    public bool UseValue => _useValue;
    public OperationType Operation => _operation;
    public float Value => _value;
    public float SignedValue => _operation.ApplySign(_value);
    public int IntegerValue => Mathf.RoundToInt(_value);
    public int SignedIntegerValue => _operation.ApplySign(Mathf.RoundToInt(_value));
}
