/// <summary>The state of the in-game UI (see UIManager).</summary>
public enum UIState
{
    Default,
    Playing = Default,
    GameScreen = Default,
    PopupDialog,
    CPUTurn
}
