/// <summary>Where an AdjustmentValue takes the position it samples its interval at.</summary>
public enum SampleParameter
{
    RandomSample,
    HeartsAndMindsScore,
    LeftValue,
    RightValue
}
