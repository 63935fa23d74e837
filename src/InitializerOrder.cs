/// <summary>The order in which the Initializer initializes registered objects (first value first).</summary>
public enum InitializerOrder
{
    TempDefault,
    Default,
    CellObjectBehaviours,
    BeforeScenario,
    Scenario,
    AfterCellObjects,
    Detection,
    PlayerManager,
    GameCamera,
    ScenarioEvent,
    UIManager,
    Timeline,
    AfterUIObjects,
    EndTurnButton,
    PostInitialize
}
