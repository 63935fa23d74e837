using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Commands a unit carries out over one or more turns: a player's multi-turn order, or an enemy AI mission.
/// Each turn the unit works through the commands until it runs out of action points or a move needs more turns.
/// </summary>
public class UnitMission
{
    public enum MissionStatus
    {
        Active,
        Completed,
        Cancelled,
        Normal = Active,
        Pending = Active
    }

    protected Unit _unit;
    private List<Command> _commands = new List<Command>();
    private MissionStatus _status = MissionStatus.Active;

    public UnitMission(Unit unit)
    {
        _unit = unit;
    }

    public Unit Unit { get { return _unit; } }

    public MissionStatus Status { get { return _status; } }

    public List<Command> CommandList { get { return _commands; } }

    public void AddCommand(Command command)
    {
        _commands.Add(command);
    }

    public void CancelMission()
    {
        _status = MissionStatus.Cancelled;
    }

    public void LogMission()
    {
        Debug.LogFormat(_unit, "{0} for {1}: {2}", GetType().Name, _unit.name, string.Join(" | ", _commands));
    }

    public IEnumerator ExecuteNextTurn()
    {
        CommandManager commandManager = SingletonBehaviour<CommandManager>.Instance;

        while (_status == MissionStatus.Active && _commands.Count > 0)
        {
            Command command = _commands[0];
            if (!_unit.IsAlive || !command.IsValid())
            {
                CancelMission();
                yield break;
            }

            if (_unit.HasActionPoints && !_unit.ActionPoints.HasAvailablePoints)
            {
                yield break;
            }

            Cell destination = null;
            TargetableUnitActionCommand targetable = command as TargetableUnitActionCommand;
            PathedUnitAction pathedAction = targetable != null ? targetable.UnitAction as PathedUnitAction : null;
            if (pathedAction != null)
            {
                if (!pathedAction.CalculatePath(targetable.Target))
                {
                    CancelMission();
                    yield break;
                }

                UnitOrder order = pathedAction.Order;
                MoveAction moveAction = pathedAction as MoveAction;
                if (moveAction != null && !(targetable.Target is Cell) && order.TotalLength <= 2 && moveAction.HasDirectCombat)
                {
                    // Moved up to the target: attack it.
                    command = new TargetableUnitActionCommand(moveAction.DirectCombat, targetable.Target);
                }
                else if (!order.IsSingleCell)
                {
                    // Move toward the cell the action is performed from; the action waits until the unit is there.
                    destination = order.PathCells[order.TotalLength - 1];
                    if (moveAction == null)
                    {
                        _unit.MoveAction.CalculatePath(destination);
                        command = new TargetableUnitActionCommand(_unit.MoveAction, destination);
                    }
                }
            }

            commandManager.AddCommand(command, _unit.Player);
            if (!commandManager.Commands.Contains(command))
            {
                CancelMission();
                yield break;
            }

            yield return commandManager.WaitForExecution();

            if (destination != null)
            {
                if (_unit.Cell != destination)
                {
                    // The move needs more turns.
                    yield break;
                }

                if (!(pathedAction is MoveAction))
                {
                    // Arrived: the action itself comes next.
                    continue;
                }
            }

            _commands.RemoveAt(0);
        }

        if (_status == MissionStatus.Active)
        {
            _status = MissionStatus.Completed;
            OnCompletion();

            IMissionComplete[] listeners = _unit.GetComponents<IMissionComplete>();
            for (int i = 0; i < listeners.Length; i++)
            {
                listeners[i].OnMissionComplete();
            }
        }
    }

    protected virtual void OnCompletion()
    {
    }
}
