/// <summary>A component told when the scenario event on its GameObject cleans up after executing.</summary>
public interface IScenarioEventCleanupListener
{
    void OnMyScenarioEventCleanup();
}
