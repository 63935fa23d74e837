/// <summary>Whether a political event is good or bad news; Positive and Negative are the scenario scripts' names for the same two kinds.</summary>
public enum PoliticalEventType
{
    Good,
    Bad,
    Positive = Good,
    Negative = Bad
}
