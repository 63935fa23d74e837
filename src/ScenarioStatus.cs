/// <summary>The outcome of a scenario or of one of its objectives.</summary>
public enum ScenarioStatus
{
    Pending,
    Completed,
    Failed
}
