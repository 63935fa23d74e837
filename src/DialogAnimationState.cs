/*
 * Animator state behaviour that, on state exit, passes its configured event to every
 * IDialogAnimationStateListener component on the Animator's own GameObject.
 */
using UnityEngine;

public class DialogAnimationState : StateMachineBehaviour
{
    [SerializeField]
    private DialogAnimationStateEvent _stateExitEvent;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        // A value of Nothing turns off the callback, so no listener lookup happens.
        if (_stateExitEvent == DialogAnimationStateEvent.Nothing)
        {
            return;
        }

        var listeners = animator.GetComponents<IDialogAnimationStateListener>();
        for (int i = 0; i < listeners.Length; i++)
        {
            listeners[i].OnStateExit(_stateExitEvent);
        }
    }
}
