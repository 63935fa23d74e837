/*
 * Multi-purpose turn button whose label, tooltip and click behaviour follow a State chosen every
 * frame in Update. It shows cancel while a command executes, continue when the human player awaits
 * sequence confirmation, and confirm after a first end-turn attempt with units still available;
 * otherwise it shows end turn. It registers with Initializer and stays inactive until Initialize
 * subscribes to selection changes, which reset the pending confirmation. Clicks act only for a
 * human current player with the button enabled.
 */
using UnityEngine;

public class EndTurnButton : ButtonBehaviour, IInitializable
{
    public enum State
    {
        EndTurn,
        ConfirmEndTurn,
        ContinueMission,
        CancelMission,
        Cancelling
    }

    [SerializeField] private Animator _animator;

    State _state;
    /// <summary>
    /// Set by a first end-turn click while units are still available; cleared by ending the turn or
    /// by any selection change.
    /// </summary>
    bool _confirmEndTurn;

    protected override void Awake()
    {
        base.Awake();
        Initializer.Register(this, InitializerOrder.EndTurnButton);
        _state = State.EndTurn;
        // Stays hidden until Initializer calls Initialize.
        gameObject.SetActive(false);
    }

    public void Initialize()
    {
        SelectionManager.Instance.onSelectionChanged.AddListener(OnSelectionChanged);
        gameObject.SetActive(true);
    }

    private void OnSelectionChanged()
    {
        _confirmEndTurn = false;
    }

    private void Update()
    {
        if (Initializer.IsStarted && PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer)
        {
            // Re-evaluated every frame, so the button is disabled during non-human turns.
            _button.enabled = PlayerManager.Instance.CurrentPlayer.IsHuman;

            if (CommandManager.Instance.IsCurrentlyExecuting)
            {
                // Keeps Cancelling once cancel was clicked, for as long as the command is still
                // executing.
                if (_state != State.Cancelling)
                    SetState(State.CancelMission);
            }
            else if (PlayerManager.Instance.HumanPlayer.WaitingForContinueSequenceConfirmation)
            {
                SetState(State.ContinueMission);
            }
            else if (_confirmEndTurn)
            {
                SetState(State.ConfirmEndTurn);
            }
            else
            {
                SetState(State.EndTurn);
            }
        }
        else
        {
            _button.enabled = false;
        }
    }

    private void SetState(State state)
    {
        // Skips redundant label and tooltip writes when the state is unchanged.
        if (state == _state)
        {
            return;
        }
        _state = state;

        // Fetches references if the tooltip is still missing, since SetState can run before they
        // are set.
        if (_tooltip == null)
            GetReferences();

        switch (_state)
        {
            case State.EndTurn:
                _text.text = "END TURN";
                _tooltip.SetText("END CURRENT TURN");
                break;
            case State.ConfirmEndTurn:
                _text.text = "CONFIRM";
                _tooltip.SetText("END TURN REGARDLESS OF AVAILABLE UNITS");
                break;
            case State.ContinueMission:
                _text.text = "CONTINUE";
                _tooltip.SetText("CONTINUE PAST TURN ORDERS");
                break;
            case State.CancelMission:
                _text.text = "CANCEL";
                _tooltip.SetText("CANCEL ACTIVE ORDER");
                break;
            case State.Cancelling:
                _text.text = "CANCEL";
                _tooltip.SetText("CANCEL ACTIVE ORDER");
                _button.enabled = false;
                break;
        }
    }

    protected override void OnClicked()
    {
        if (!PlayerManager.Instance.CurrentPlayer.IsHuman)
        {
            return;
        }

        if (_button.enabled)
        {
            switch (_state)
            {
                case State.EndTurn:
                    TryEndTurn();
                    break;
                case State.ConfirmEndTurn:
                    TryEndTurn();
                    break;
                case State.ContinueMission:
                    PlayerManager.Instance.HumanPlayer.ContinueNextPendingMission();
                    break;
                case State.CancelMission:
                    if (PlayerManager.Instance.HumanPlayer.LastActiveUnit != null)
                    {
                        PlayerManager.Instance.HumanPlayer.LastActiveUnit.InterruptAction();
                    }
                    // Assigned directly rather than through SetState, so the label stays CANCEL
                    // and Update will not switch back to CancelMission while the interrupted
                    // command still executes.
                    _state = State.Cancelling;
                    break;
            }
        }
    }

    private void TryEndTurn()
    {
        // Show a warning if attempting to end turn while units are still available
        if (PlayerManager.Instance.HumanPlayer.AvailableUnitCount > 0 && !_confirmEndTurn)
        {
            // A first attempt with, say, 2 available units only plays the NeedOrders animation and
            // arms the confirmation; a second click ends the turn.
            _animator.SetTrigger("NeedOrders");
            _confirmEndTurn = true;
        }
        else
        {
            // Deselects before ending the turn, and clears the confirmation flag for the next
            // turn.
            SelectionManager.Instance.DeselectObject();
            PlayerManager.Instance.HumanPlayer.EndTurn();
            SoundFactory.Prefetch("SFX_End_Turn").Play();
            _confirmEndTurn = false;
        }
    }
}
