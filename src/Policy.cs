/// <summary>The political stance of an election candidate.</summary>
public enum Policy
{
    Conservative,
    Moderate,
    Liberal
}
