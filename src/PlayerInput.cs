/*
 * Turns mouse input into targeting for the selected unit action or player ability, and otherwise
 * into plain selection clicks. ProcessInput compares the mouse cell, selected action, selected
 * ability and last executed command with cached copies, and sets two dirty flags when any differ.
 * While a command executes or the UI is not in the Playing state it keeps both flags dirty and
 * only allows selection. Otherwise it dispatches to TargetUnitAction or TargetPlayerAbility, which
 * redraw highlights and paths only while dirty, store the values they drew for, and on a left
 * click queue a command or reselect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// Taken from the same GameObject in Awake and compared with the selected unit's owner, so
    /// input only targets this player's units.
    /// </summary>
    HumanPlayer _player;
    /// <summary>
    /// These cached values are written only inside the targeting methods when they rebuild, so
    /// ProcessInput sees no change until the selection or the world moves on.
    /// </summary>
    Cell _lastMouseCell;
    Command _lastCommandExecuted;
    UnitAction _lastSelectedAction;
    PlayerAbility _lastSelectedAbility;
    ITargetable _target;
    /// <summary>
    /// Set only once a target is found (and, for pathed actions, a path is calculated), and gates
    /// whether a left click issues the action.
    /// </summary>
    bool _canPathToTarget = false;
    /// <summary>
    /// Both flags start true so the first frame draws highlights and a path.
    /// </summary>
    bool _dirtyPath = true;
    bool _dirtyMarkers = true;

    void Awake()
    {
        _player = GetComponent<HumanPlayer>();
    }

    public void ProcessInput()
    {
        // dirty path if mouse has moved to another cell or if selected unit action has changed
        if ( _lastMouseCell != SingletonBehaviour<CellManager>.Instance.MouseCell || _lastSelectedAction != SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction )
            _dirtyPath = true;

        // dirty markers if the last command executed changed or if selected unit action changes
        if ( _lastCommandExecuted != SingletonBehaviour<CommandManager>.Instance.LastCommandExecuted || _lastSelectedAbility != SingletonBehaviour<SelectionManager>.Instance.SelectedPlayerAbility || _lastSelectedAction != SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction )
        {
            // A new command or ability invalidates both the highlights and the path, not just the
            // markers.
            _dirtyMarkers = true;
            _dirtyPath = true;
        }

        // clear markers if dirty
        if ( _dirtyMarkers )
            SingletonBehaviour<GameCamera>.Instance.HighlightWorld.ClearMarkers();

        // clear path if dirty
        if ( _dirtyPath )
        {
            SingletonBehaviour<UIManager>.Instance.PathDrawer.ClearPaths();
            SingletonBehaviour<UIManager>.Instance.CombatChanceDisplay.Hide();
        }

        // While busy or outside gameplay, both flags stay dirty so everything is redrawn once
        // input resumes, and clicks only select objects, and only in the Playing state.
        if ( SingletonBehaviour<CommandManager>.Instance.IsCurrentlyExecuting || SingletonBehaviour<UIManager>.Instance.State != UIState.Playing )
        {
            _dirtyMarkers = true;
            _dirtyPath = true;
            if ( SingletonBehaviour<UIManager>.Instance.State == UIState.Playing && Mouse.GetButtonDown( Mouse.Button.Left ) )
                SingletonBehaviour<SelectionManager>.Instance.TrySelectMouseObject();
        }
        else
        {
            // The unit action must belong to a living, human-owned unit and be performable right
            // now, otherwise input falls through to ability or plain selection handling.
            if ( SingletonBehaviour<SelectionManager>.Instance.State == SelectionState.UnitActionSelected
                && SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction.Unit.IsAlive
                && SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction.Unit.PlayerType == PlayerType.HumanPlayer
                && SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction.CanBePerformedNow() 
                )
            {
                // Holding the middle mouse button suspends targeting, and when this check fails
                // the later branches are not tried, so a left click then does nothing.
                if ( !Input.GetMouseButton( 2 ) && SingletonBehaviour<SelectionManager>.Instance.SelectedUnit.Player == _player && !SingletonBehaviour<SelectionManager>.Instance.SelectedUnit.IsStored )
                    TargetUnitAction( SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction, SingletonBehaviour<CellManager>.Instance.MouseCell );
            }
            else if ( SingletonBehaviour<SelectionManager>.Instance.State == SelectionState.PlayerAbilitySelected && SingletonBehaviour<SelectionManager>.Instance.SelectedPlayerAbility.IsAvailable )
            {
                TargetPlayerAbility( SingletonBehaviour<SelectionManager>.Instance.SelectedPlayerAbility, SingletonBehaviour<CellManager>.Instance.MouseCell );
            }
            else if ( Mouse.GetButtonDown( Mouse.Button.Left ) )
            {
                SingletonBehaviour<SelectionManager>.Instance.TrySelectMouseObject();
            }
        }
    }

    /// <summary>
    /// Mirrors TargetUnitAction for abilities: highlight once while dirty, show info over a valid
    /// target, and on click pay and queue the ability or reselect.
    /// </summary>
    void TargetPlayerAbility( PlayerAbility ability, Cell targetCell )
    {
        // highlight potential cells
        if ( _dirtyMarkers )
        {
            // Recording the ability and command here makes the next ProcessInput comparison see no
            // change, which keeps the highlights from being redrawn every frame.
            _lastSelectedAbility = ability;
            _lastCommandExecuted = SingletonBehaviour<CommandManager>.Instance.LastCommandExecuted;
            ability.HighlightCells();
            _dirtyMarkers = false;
        }

        if ( !SingletonBehaviour<UIManager>.Instance.IsMouseOverUI && targetCell != null )
        {
            ITargetable potentialTarget = ability.GetTargetAtCell( targetCell );
            if ( potentialTarget != null ) // cell chosen is over a target
            {
                IMouseOverInfo info = ability as IMouseOverInfo;
                if ( info != null )
                    info.MouseOverInfo( targetCell );
            }
            else
            {
                SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();
            }
            
            if ( Mouse.GetButtonDown( Mouse.Button.Left ) )
            {
                SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();
                if ( potentialTarget != null ) // cell chosen is over a target
                {
                    // The cost is charged before queuing; if TryApplyCost fails nothing is queued
                    // and the ability stays selected.
                    if ( ability.TryApplyCost() )
                    {
                        SoundFactory.Prefetch( ability.CommandIssuedSoundCue ).Play();
                        SingletonBehaviour<CommandManager>.Instance.AddCommand( new UsePlayerAbilityCommand( ability, potentialTarget ), _player );
                        SingletonBehaviour<SelectionManager>.Instance.DeselectPlayerAbility();
                    }
                }
                else
                {
                    SingletonBehaviour<SelectionManager>.Instance.TrySelectCell( targetCell );
                }
                // Markers and pings are cleared after any world click but _dirtyMarkers stays
                // false, so highlights come back only after ProcessInput detects a change or
                // SetDirty is called.
                SingletonBehaviour<GameCamera>.Instance.HighlightWorld.ClearMarkers();
                SingletonBehaviour<GameCamera>.Instance.HighlightWorld.ClearPings();
            }
            else
                ability.ShowOverCell( targetCell );
        }
        else
        {
            SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();
        }
    }

    /// <summary>
    /// Lets outside code force highlights and paths to be rebuilt on the next ProcessInput.
    /// </summary>
    public void SetDirty()
    {
        _dirtyMarkers = true;
        _dirtyPath = true;
    }

    void TargetUnitAction( UnitAction selectedAction, Cell targetCell )
    {
        // Falls back to the unit's own cell when the mouse is off the grid, and gives up if the
        // unit has no cell either.
        if ( targetCell == null ) targetCell = selectedAction.Unit.Cell;
        if ( targetCell == null ) return;

        // Anything that is not a TargetableUnitAction is treated as self-targeting in the else
        // branch below.
        TargetableUnitAction targetAction = selectedAction as TargetableUnitAction;
        if ( targetAction != null )
        {
            // highlight potential cells
            if ( _dirtyMarkers )
            {
                _lastSelectedAction = selectedAction;
                _lastCommandExecuted = SingletonBehaviour<CommandManager>.Instance.LastCommandExecuted;
                targetAction.HighlightCells();
                _dirtyMarkers = false;
            }

            //create and show path if mouse is within bounds
            if ( !SingletonBehaviour<UIManager>.Instance.IsMouseOverUI && targetCell != null )
            {
                // pathed action targeting
                PathedUnitAction pathAction = selectedAction as PathedUnitAction;
                if ( pathAction != null )
                {
                    IMouseOverInfo pathTargetingInfo = pathAction as IMouseOverInfo;
                    if ( pathTargetingInfo != null )
                        pathTargetingInfo.MouseOverInfo( targetCell );

                    // Path work runs only while dirty, and _dirtyPath is cleared only on a
                    // successful path, so an unreachable target is retried every frame.
                    if ( _dirtyPath )
                    {
                        _canPathToTarget = false;
                        // _lastMouseCell is refreshed only here, so moving the mouse keeps the
                        // path dirty until this branch runs again.
                        _lastMouseCell = SingletonBehaviour<CellManager>.Instance.MouseCell;
                        _target = pathAction.GetTargetAtCell( targetCell );
                        if ( _target != null )
                        {
                            if ( pathAction.CalculatePath( _target ) )
                            {
                                // The cost tooltip appears only for a positive total cost over the
                                // whole path.
                                if ( pathAction.GetTotalPoliticalPointCost( _target ) > 0 )
                                    SingletonBehaviour<UIManager>.Instance.TooltipDisplay.ShowTooltip( Symbol.GetCostString( pathAction.GetTotalPoliticalPointCost( _target ) ), true );

                                TryShowCombatChance( pathAction, _target );

                                pathAction.DrawPath( targetCell );
                                _dirtyPath = false;
                                _canPathToTarget = true;
                            }
                        }
                        else
                        {
                            SingletonBehaviour<UIManager>.Instance.TooltipDisplay.HideTooltip();
                            SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();
                        }
                    }
                }

                // ranged action targeting
                else
                {
                    // Ranged and other non-pathed targeting is recomputed every frame with no
                    // caching, and any found target counts as reachable.
                    _canPathToTarget = false;
                    _target = targetAction.GetTargetAtCell( targetCell );
                    if ( _target != null )
                    {
                        RangedUnitAction rangedAction = selectedAction as RangedUnitAction;
                        if ( rangedAction != null )
                        {
                            IMouseOverInfo rangedTargetingInfo = rangedAction as IMouseOverInfo;
                            if ( rangedTargetingInfo != null )
                                rangedTargetingInfo.MouseOverInfo( targetCell );
                        }

                        // Unlike the pathed case, the cost tooltip here is anchored in world space
                        // at the target cell.
                        if ( targetAction.GetPoliticalPointsCost( _target ) > 0 )
                            SingletonBehaviour<UIManager>.Instance.TooltipDisplay.ShowWorldSpaceTooltip( Symbol.GetCostString( targetAction.GetPoliticalPointsCost( _target ) ), targetCell.Position, true );

                        TryShowCombatChance( targetAction, _target );

                        _canPathToTarget = true;
                    }
                    else
                    {
                        SingletonBehaviour<UIManager>.Instance.TooltipDisplay.HideTooltip();
                        SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();
                    }
                }

                if ( Mouse.GetButtonDown( Mouse.Button.Left ) )
                {
                    // For pathed actions this flag can carry over from an earlier frame, because
                    // the path is not recalculated while the mouse stays on the same cell.
                    if ( _canPathToTarget )
                    {
                        string commandCue = targetAction.GetCommandIssuedSoundCue( _target );
                        if ( !String.IsNullOrEmpty( commandCue ) )
                            commandCue = RandomUtils.ChooseSet( new[] { "Bark_Yes", commandCue } );
                        if ( !String.IsNullOrEmpty( commandCue ) )
                            VoiceOverManager.PushVO( commandCue );

                        // Any AI mission the unit was running is cancelled so the manual order
                        // takes over.
                        selectedAction.Unit.AI.CancelCurrentMission();
                        targetAction.OnTargetClicked( _target );
                        SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();

                        // if the Unit has no action points left, reset the selection
                        if ( targetAction.Unit.HasActionPoints && !targetAction.Unit.ActionPoints.HasAvailablePoints )
                        {
                            SingletonBehaviour<SelectionManager>.Instance.DeselectUnitAction();
                            SingletonBehaviour<SelectionManager>.Instance.DeselectObject();
                        }
                    }
                    else
                    {
                        SingletonBehaviour<SelectionManager>.Instance.TrySelectCell( targetCell );
                    }
                }
            }
        }
        else
        {
            // self targeting action
            SelfTargetingUnitAction selfTargetingAction = selectedAction as SelfTargetingUnitAction;
            // Political points are spent before anything else, so if spending fails no sound plays
            // and no command is queued.
            if ( _player.TrySpendPoliticalPoints( selfTargetingAction.GetPoliticalPointsCost(), selfTargetingAction.PoliticalPointsCause, selfTargetingAction.PoliticalPointsAllowDeficitSpend ) )
            {
                string commandCue = selfTargetingAction.GetCommandIssuedSoundCue( null );
                // Self-targeting actions always play a sound, falling back to "Bark_Yes" when the
                // action has no cue.
                if ( String.IsNullOrEmpty( commandCue ) )
                    commandCue = "Bark_Yes";

                SoundFactory.Prefetch( commandCue ).Play();

                selectedAction.Unit.AI.CancelCurrentMission();
                // The command is queued under the unit's own player rather than the cached
                // _player.
                SingletonBehaviour<CommandManager>.Instance.AddCommand( new SelfTargetingUnitActionCommand( selfTargetingAction ), selectedAction.Unit.Player );
            }
        }
    }

    private void TryShowCombatChance( UnitAction action, ITargetable target )
    {
        // A chance is shown only when the target can defend; other targets show nothing.
        if ( target is IDefenderAction )
        {
            if ( action is MoveAction )
            {
                DirectCombatAction combatAction = action.Unit.GetComponent<DirectCombatAction>();
                // Moving onto a defender uses the unit's DirectCombatAction chance as a floored
                // percentage, e.g. 0.756 shows 75; this assumes that component exists on the unit.
                SingletonBehaviour<UIManager>.Instance.CombatChanceDisplay.Show( Mathf.FloorToInt( combatAction.GetCombatChance( target as IDefenderAction ) * 100 ), target.GetCell().Position );
            }
            else if ( action is IndirectCombatAction )
            {
                // Indirect combat always shows 100.
                SingletonBehaviour<UIManager>.Instance.CombatChanceDisplay.Show( 100, target.GetCell().Position );
            }
        }
    }
}
