/// <summary>Told by DialogAnimationState when the dialog's animator leaves a state.</summary>
public interface IDialogAnimationStateListener
{
    void OnStateExit(DialogAnimationStateEvent stateEvent);
}
