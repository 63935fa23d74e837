/// <summary>A component told when the scenario event on its GameObject executes, and when that execution has completed.</summary>
public interface IScenarioEventExecuteListener
{
    void OnMyScenarioEventExecute();
    void OnMyScenarioEventExecuteCompleted();
}
