/// <summary>A condition that must hold for the scenario event on its GameObject to execute.</summary>
public interface IScenarioEventCondition
{
    bool ScenarioEventCanExecute();
}
