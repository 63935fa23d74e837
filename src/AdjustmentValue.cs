/*
 * Serializable value that samples a number from an Interval at a position chosen by
 * SampleParameter, then optionally signs the result through its OperationType. ParameterValue
 * supplies that position: a random value, the human player's average hearts-and-minds score
 * divided by 100, or a fixed 0 or 1 for the left or right value.
 */
using System;
using UnityEngine;

[Serializable]
public struct AdjustmentValue
{
    [SerializeField] private OperationType _operation;
    
    [SerializeField] private SampleParameter _sampleParameter;
    
    [SerializeField] private Interval _interval;
    
    public OperationType Operation => _operation;
    public SampleParameter SampleParameter => _sampleParameter;
    public OperationType Interval => _operation;

    public int SampleInteger(bool applyOperation = true)
    {
        int raw = _interval.SampleInteger(ParameterValue());

        return applyOperation ? _operation.ApplySign(raw) : raw;
    }

    public float SampleFloat(bool applyOperation = true)
    {
        float raw = _interval.SampleFloat(ParameterValue());

        return applyOperation ? _operation.ApplySign(raw) : raw;
    }

    /// <summary>
    /// An enum value with no case here throws ArgumentOutOfRangeException instead of sampling.
    /// </summary>
    private float ParameterValue()
    {
        switch (_sampleParameter)
        {
            case SampleParameter.RandomSample:
                return UnityEngine.Random.value;
            case SampleParameter.HeartsAndMindsScore:
                // For example, an average score of 50 gives 0.5.
                return PlayerManager.Instance.HumanPlayer.AverageHeartsAndMinds / 100f;
            case SampleParameter.LeftValue:
                return 0f;
            case SampleParameter.RightValue:
                return 1f;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
