/*
 * Base for actions aimed at an ITargetable. Subclasses decide what counts as a target on a cell
 * and how the action runs. A click queues a command for the unit's player. Execute runs the
 * routine as a coroutine owned by the CommandManager.
 */
using System.Collections;
using UnityEngine;

public abstract class TargetableUnitAction : UnitAction
{
    public virtual bool PoliticalPointsAllowDeficitSpend
    {
        get { return true; }
    }

    public virtual PoliticalPointsCause PoliticalPointsCause
    {
        get { return PoliticalPointsCause.Logistics; }
    }

    public abstract ITargetable GetTargetAtCell(Cell targetCell);

    public virtual void HighlightCells()
    {
    }

    protected abstract IEnumerator ExecutionRoutine(ITargetable target);

    /// <summary>
    /// Default click handling queues the command with no pathing; PathedUnitAction overrides this
    /// to send far targets to a mission.
    /// </summary>
    public virtual void OnTargetClicked(ITargetable target)
    {
        SingletonBehaviour<CommandManager>.Instance.AddCommand(new TargetableUnitActionCommand(this, target), _unit.Player);
    }

    /// <summary>
    /// A cell has a valid target exactly when GetTargetAtCell returns non-null for it.
    /// </summary>
    public bool HasValidTarget(Cell targetCell)
    {
        return GetTargetAtCell(targetCell) != null;
    }

    public Coroutine Execute(ITargetable target)
    {
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(ExecutionRoutine(target));
    }

    public virtual int GetPoliticalPointsCost(ITargetable target)
    {
        return 0;
    }
}
