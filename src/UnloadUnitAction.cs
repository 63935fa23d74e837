/*
 * Unloads the first unit held in this transport's storage onto a target cell. HighlightCells reads
 * a CustomLoadingRule from that stored unit and keeps it in _customLoadingRule. When that rule is
 * applicable, it decides the adjacency, same-cell and cell checks; otherwise the terrain mask and
 * the stored unit's movement rules decide. ExecutionRoutine plays a pre-unload animation, then
 * aborts if an opposing unit holds the target's matching occupancy slot or an opposing structure
 * is undetected. Otherwise it unstores the unit, tries to garrison it and plays a post-unload
 * animation.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UnitStorage))]
[RequireComponent(typeof(MoveAction))]
public class UnloadUnitAction : PathedUnitAction
{
    /// <summary>
    /// Set in PreCellRegistration and used by every check below.
    /// </summary>
    private UnitStorage _storage;

    [Tooltip("Specifies if this action can be used if the player has insufficient political points.")]
    [SerializeField]
    bool _politicalPointsAllowDeficitSpend = true;
    public override bool PoliticalPointsAllowDeficitSpend
    {
        get
        {
            return _politicalPointsAllowDeficitSpend;
        }
    }

    /// <summary>
    /// Null until HighlightCells runs; it then keeps the last highlighted stored unit's rule until
    /// the next highlight.
    /// </summary>
    protected CustomLoadingRule _customLoadingRule;
    public override bool CanPerformFromAdjacentCells(Cell targetCell)
    {
        // An applicable custom rule fully decides the result; the base rule is used only
        // otherwise.
        if (_customLoadingRule != null && _customLoadingRule.IsApplicableRightNow(_unit))
        {
            return _customLoadingRule.CanUnloadFromAdjacentCell(this, targetCell);
        }
        else
        {
            return base.CanPerformFromAdjacentCells(targetCell);
        }
    }

    public override bool CanPerformFromSameCell(Cell targetCell)
    {
        if (_customLoadingRule != null && _customLoadingRule.IsApplicableRightNow(_unit))
        {
            return _customLoadingRule.CanUnloadFromSameCell(this, targetCell);
        }
        else
        {
            return base.CanPerformFromSameCell(targetCell);
        }
    }

    public UnitStorage Storage
    {
        get
        {
            return _storage;
        }
    }

    [Tooltip("The terrain types that this unit can unload units onto.")]
    [SerializeField, EnumMask]
    TerrainType _unloadableTerrainMask = EnumMask.GetMask(default(TerrainType));

    private IUnitTransportAnimator _transportAnimator;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        _storage = GetComponent<UnitStorage>();
        // Optional; when null, every animation step is skipped.
        _transportAnimator = GetComponentInChildren<IUnitTransportAnimator>();
    }

    public override string GetTooltipText()
    {
        return "Unload transported unit";
    }

    public override bool CanBePerformedNow()
    {
        // The other methods call GetFirstStoredUnit and rely on this guard that storage is not
        // empty.
        return !_storage.IsEmpty;
    }

    public override void HighlightCells()
    {
        Unit firstStoredUnit = _storage.GetFirstStoredUnit();
        // Overwritten on every highlight, and null when the stored unit has no custom rule.
        _customLoadingRule = firstStoredUnit.GetComponent<CustomLoadingRule>();
        if (_customLoadingRule != null)
        {
            _customLoadingRule.HighlightCells(this.Unit);
        }
    }

    public override ITargetable GetTargetAtCell(Cell cell)
    {
        bool resultAdjacent = CanPerformFromAdjacentCells(cell);
        bool resultSameCell = CanPerformFromSameCell(cell);
        // Example: a rule that allows only adjacent unloading rejects the transport's own cell.
        if (resultAdjacent && resultSameCell == false && cell == _unit.Cell)
        {
            // Can unload this unit only from adjacent cells, first cell target
            return null;
        }

        Unit firstStoredUnit = _storage.GetFirstStoredUnit();

        // Check if the stored unit can stop on the target cell
        // Not all units have move action: those skip this check
        if (firstStoredUnit.HasMoveAction && !firstStoredUnit.MoveAction.CanStopOnCell(cell))
        {
            return null;
        }

        // This branch returns a final answer, and the terrain mask is not consulted.
        if (_customLoadingRule != null && _customLoadingRule.IsApplicableRightNow(_unit) )
        {
            if (_customLoadingRule.CanUnloadOnCell(cell))
            {
                // Main unit has terrain rules, unloaded unit can not have MoveAction
                if (firstStoredUnit.HasMoveAction == false || firstStoredUnit.MoveAction.CanOccupyCell(cell, false))
                {
                    return cell;
                }
                else 
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        // Without a custom rule, the stored unit must have a MoveAction, so units without one can
        // never be unloaded on this path.
        if (EnumMask.Contains(_unloadableTerrainMask, cell.TerrainType) && firstStoredUnit.HasMoveAction && firstStoredUnit.MoveAction.CanOccupyCell(cell, false))
        { 
            return cell;
        }
        else
        {
            return null;
        }
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);
        Unit targetUnit = _storage.GetFirstStoredUnit();

        // The pre-unload animation is skipped during instant execution or when there is no
        // animator.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution && _transportAnimator != null)
        {
            yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_transportAnimator.PlayPreUnloadAnimation(targetUnit, target));
        }

        // The blocker is looked up in the occupancy slot the stored unit would use.
        Unit obstructionUnit = target.GetCell().GetUnit(targetUnit.CurrentOccupancyType);

        if (obstructionUnit != null)
        {
            // Only an opposing occupant blocks; any other occupant lets the unload continue.
            if (obstructionUnit.Player.IsOpponentOf(Unit.Player))
            {
                if (_unit.Player != obstructionUnit.Player)
                {
                    // The blocking unit stays revealed to this player until the end of the turn.
                    RevealUntilEndOfTurn.TryAdd(obstructionUnit.Detectable, DetectionType.Opponent, _unit.Player);
                }

                if (_transportAnimator != null)
                {
                    yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_transportAnimator.PlayPostUnloadAnimation(targetUnit));
                }

                Debug.LogFormat("Cell obstructed by unit: {0}", obstructionUnit);
                // The routine ends with the unit still stored.
                yield break;
            }
        }

        // An opposing structure that has a Detectable and is not yet detected by this player also
        // blocks the unload.
        if (target.GetCell().HasStructure && target.GetCell().Structure.HasDetectable && !target.GetCell().Structure.Detectable.IsDetectedBy(_unit.Player) && target.GetCell().Structure.Player.IsOpponentOf(Unit.Player) )
        {
            if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution && _transportAnimator != null)
            {
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_transportAnimator.PlayPostUnloadAnimation(targetUnit));
            }

            Debug.LogFormat("Cell obstructed by structure: {0}", obstructionUnit);
            yield break;
        }

        // One frame passes before unstoring.
        yield return null;

        // Rechecks that the unit is still stored after the animations and waits before unstoring
        // it.
        if (_storage.IsUnitStored(targetUnit))
        {
            // Unstoring runs on the CommandManager and is awaited; garrisoning is tried only
            // afterwards, on the target cell.
            yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_storage.UnstoreUnitRoutine(targetUnit, target.GetCell()));

            // Try to garrison the unloaded unit
            targetUnit.TryGarrison();
        }

        // The post-unload animation closes a successful unload and is skipped in instant
        // execution.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution && _transportAnimator != null)
        {
            yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_transportAnimator.PlayPostUnloadAnimation(targetUnit));
        }
    }
}
