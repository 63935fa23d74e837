/// <summary>What a dialog's animator reports when it leaves a state (see DialogAnimationState).</summary>
public enum DialogAnimationStateEvent
{
    Nothing,
    Shown,
    Hidden
}
