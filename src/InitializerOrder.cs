/// <summary>The order in which the Initializer initializes registered objects (first value first).</summary>
public enum InitializerOrder
{
    TempDefault,
    Default,
    CellObjectBehaviours,
    AfterCellObjects,
    Detection,
    PlayerManager,
    GameCamera,
    BeforeScenario,
    Scenario,
    ScenarioEvent,
    UIManager,
    Timeline,
    AfterUIObjects,
    EndTurnButton,
    PostInitialize
}
