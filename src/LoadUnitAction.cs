/*
 * Makes a transport unit load another unit, either one standing on the target cell or one held in
 * a structure's garrison. GetTargetAtCell and GetTargetableGarrison choose targets using the
 * storage's own check plus any CustomLoadingRule on the candidate. CalculatePath builds the order
 * that moves the transport, and ExecutionRoutine does the loading. For a garrison, a picker
 * dialog's callback writes the chosen object into a field, which the routine reads once the dialog
 * closes. The cost is charged only when a unit is actually loaded.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UnitStorage), typeof(MoveAction))]
public class LoadUnitAction : PathedUnitAction
{
    UnitStorage _storage;
    IUnitTransportAnimator _transportAnimator;
    SelectableObject _pickedObject;
    GoodsTransport _goodsTransport;

    [Tooltip("Specifies if this action can be used if the player has insufficient political points.")]
    [SerializeField]
    bool _politicalPointsAllowDeficitSpend = true;

    public UnitStorage Storage { get { return _storage; } }
    public override bool PoliticalPointsAllowDeficitSpend
    {
        get
        {
            return _politicalPointsAllowDeficitSpend;
        }
    }
    /// <summary>
    /// The real charge is made by base.ApplyCost inside ExecutionRoutine, just before a unit is
    /// loaded.
    /// </summary>
    public override void ApplyCost()
    {
        // Cost will be applied once target reaches unit, the unit may be killed without being
        // picked up.
    }

    public override string GetTooltipText()
    {
        return "Load unit for transport";
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _storage = GetComponent<UnitStorage>();
        // May be null; when it is present, carried goods block loading in CanBePerformedNow.
        _goodsTransport = GetComponent<GoodsTransport>();
    }

    public override void HighlightCells()
    {
        // The list is borrowed from a pool and must be released once the markers are added.
        List<Cell> reachableCells = Retro.Collections.ListPool<Cell>.Get();

        Pathfinder.Instance.GetReachableCells(_moveAction, true, CanPerformFromAdjacentCells, reachableCells, 0);
        // Only reachable cells that hold a loadable unit or garrison keep a target marker.
        reachableCells.RemoveAll(c => GetTargetAtCell(c) == null || GetTargetAtCell(c) is Cell);

        GameCamera.Instance.HighlightWorld.AddMarkers(reachableCells, CellMarkerType.Target);

        Retro.Collections.ListPool<Cell>.Release(reachableCells);
    }

    void Start()
    {
        _transportAnimator = GetComponentInChildren<IUnitTransportAnimator>();
    }

    /// <summary>
    /// Returns the first unit on the cell, other than this one, that the storage accepts. A
    /// CustomLoadingRule that applies right now has the final say: if it refuses, the unit is
    /// skipped and the search moves on. A rule that does not apply now is ignored. If no unit
    /// qualifies, the cell's garrison is tried.
    /// </summary>
    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Any unit at all would qualify as a target.
        List<Unit> units = targetCell.GetAllUnits(_unit.Player);
        for(int i = 0; i < units.Count; i ++)
        {
            if (units[i] != null && units[i] != _unit && _storage.CanStoreUnit(units[i]))
            {
                CustomLoadingRule customLoadingRule = units[i].GetComponent<CustomLoadingRule>();
                if(customLoadingRule != null && customLoadingRule.IsApplicableRightNow(_unit))
                {
                    if (customLoadingRule.CanUnitBeLoaded(_unit))
                    {
                        return units[i];
                    }
                    else
                    {
                        // Skip other standard check.
                        continue;
                    }
                }
                // Reached when the unit has no rule or its rule does not apply now, so the storage
                // check alone decides.
                return units[i];
            }
        }

        return GetTargetableGarrison(targetCell);
    }

    /// <summary>
    /// Uses the same rule logic as for units on the cell but returns the structure itself when any
    /// garrisoned unit can be loaded; which unit to load is chosen later in the picker.
    /// </summary>
    protected Structure GetTargetableGarrison(Cell targetCell)
    {
        if (targetCell.HasStructure && targetCell.Structure.HasGarrison)
        {
            var storedUnits = targetCell.Structure.Garrison.StoredUnits;
            for(int i = 0; i < storedUnits.Count; i ++)
            {
                if (_storage.CanStoreUnit(storedUnits[i]))
                {
                    CustomLoadingRule customLoadingRule = storedUnits[i].GetComponent<CustomLoadingRule>();
                    if (customLoadingRule != null && customLoadingRule.IsApplicableRightNow(_unit))
                    {
                        if (customLoadingRule.CanUnitBeLoaded(_unit))
                        {
                            return targetCell.Structure;
                        }
                        else
                        {
                            // Skip other standard check.
                            continue;
                        }
                    }
                    return targetCell.Structure;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Structures, and targets that can't be handled from an adjacent cell, get a direct order to
    /// the target cell. Otherwise one order is built for each neighbour the unit can stop on, and
    /// the shortest TotalLength wins, with ties keeping the first. Example: valid orders of length
    /// 6, 4 and 4 pick the first 4. With no valid neighbour order the method returns false and
    /// leaves _order unchanged.
    /// </summary>
    public override bool CalculatePath(ITargetable target)
    {
        // If a unit or structure is selected.
        if (!CanPerformFromAdjacentCells(target.GetCell()) || target is Structure)
        {
            _order = new UnitOrder(this, _unit.Cell, target.GetCell(), target, true);
            return _order.IsValid;
        }

        // Otherwise construction from adjacent cells is allowed, so lets find the source cell that gives the shortest
        // path.
        List<Cell> adjacentCells = Retro.Collections.ListPool<Cell>.Get();
        CellManager.Instance.GetNeighbours(target.GetCell(), adjacentCells);
        List<UnitOrder> movableOrders = new List<UnitOrder>();

        for (int i = 0; i < adjacentCells.Count; i ++)
        {
            if (_moveAction.CanStopOnCell(adjacentCells[i]))
            {
                UnitOrder order = new UnitOrder(this, _unit.Cell, adjacentCells[i], target);
                if (order.IsValid)
                {
                    movableOrders.Add(order);
                }
            }
        }

        Retro.Collections.ListPool<Cell>.Release(adjacentCells);

        if (movableOrders.Count > 0)
        {
            _order = null;
            int totalMovementLength = int.MaxValue;
            for(int i = 0; i < movableOrders.Count; i ++)
            {
                if (movableOrders[i].TotalLength < totalMovementLength)
                {
                    _order = movableOrders[i];
                    totalMovementLength = movableOrders[i].TotalLength;
                }
            }
            // Only valid orders were added to the list, so the chosen one is valid as well.
            return _order.IsValid;
        }

        return false;
    }

    #region ObjectPicker
    void OnObjectPicked(SelectableObject selectableObject)
    {
        _pickedObject = selectableObject;
    }
    #endregion

    /// <summary>
    /// A transport still carrying goods can't load units. Without a GoodsTransport component, only
    /// storage capacity matters.
    /// </summary>
    public override bool CanBePerformedNow()
    {
        if(_goodsTransport != null && !_goodsTransport.IsEmpty)
        {
            return false;
        }

        return !_storage.IsFull;
    }

    public override string GetCommandIssuedSoundCue(ITargetable target)
    {
        return null;
    }

    protected override System.Collections.IEnumerator ExecutionRoutine(ITargetable target)
    {
        yield return FollowCamera.Instance.View(transform.position, 0.5f);
        // A plain Cell target is resolved first: a garrisoned structure takes priority, otherwise
        // the ground unit on the cell is used. If neither exists, the target stays a Cell and
        // neither branch below runs.
        if (target is Cell)
        {
            if (target.GetCell().HasStructure && target.GetCell().Structure.HasGarrison)
            {
                target = target.GetCell().Structure;
            }
            else
            {
                Unit cellUnit = target.GetCell().GetUnit(OccupancyType.Ground);
                if (cellUnit != null)
                {
                    target = cellUnit;
                }
            }
        }

        Debug.Log(1);
        if (target is Unit)
        {
            Debug.Log(2);
            Unit targetUnit = target as Unit;

            VoiceOverManager.PushVO("Bark_Yes");
            // Do unit walk animation to structure.
            if (!CommandManager.Instance.InstantExecution)
            {
                Debug.Log(3);
                if(_transportAnimator != null)
                {
                    yield return StartCoroutine(_transportAnimator.PlayPreLoadAnimation(targetUnit, target));
                }
            }

            Debug.Log(4);
            // The cost is charged after the pre-load animation, right before the unit is stored.
            base.ApplyCost();

            // The target unit's current mission is cancelled before it goes into storage.
            targetUnit.AI.CancelCurrentMission();

            // Trigger loading.
            yield return CommandManager.Instance.StartCoroutine(_storage.StoreUnitRoutine(targetUnit));

            Debug.Log(5);
            // Do unit finish transport.
            if (!CommandManager.Instance.InstantExecution)
            {
                Debug.Log(6);
                if(_transportAnimator != null)
                {
                    yield return StartCoroutine(_transportAnimator.PlayPostLoadAnimation(targetUnit));
                }
            }
        }
        else if (target is Structure)
        {
            // Show UI for picking unit to store.
            List<SelectableObject> pickableObjects = new List<SelectableObject>();
            // This repeats the GetTargetableGarrison filter, so the picker lists only the
            // garrisoned units that can be loaded right now. If none remain, the routine ends
            // without charging any cost.
            var storedUnits = target.GetCell().Structure.Garrison.StoredUnits;
            for (int i = 0; i < storedUnits.Count; i++)
            {
                if (_storage.CanStoreUnit(storedUnits[i]))
                {
                    CustomLoadingRule customLoadingRule = storedUnits[i].GetComponent<CustomLoadingRule>();
                    if (customLoadingRule != null && customLoadingRule.IsApplicableRightNow(_unit))
                    {
                        if (customLoadingRule.CanUnitBeLoaded(_unit))
                        {
                            pickableObjects.Add(storedUnits[i].SelectableObject);
                        }
                        else
                        {
                            // Skip other standard check.
                            continue;
                        }
                    }
                    else
                    {
                        pickableObjects.Add(storedUnits[i].SelectableObject);
                    }
                }
            }

            if (pickableObjects.Count == 0)
            {
                yield break;
            }

            // Cleared before the dialog opens so a stale pick from an earlier run cannot be
            // loaded. The loop then waits one frame at a time until the dialog closes.
            _pickedObject = null;
            UIManager.Instance.ObjectPickerDialog.Populate(pickableObjects,
                OnObjectPicked,
                false,
                "Load Unit");
            while (UIManager.Instance.ObjectPickerDialog.IsShowing)
            {
                yield return null;
            }
            // Reselect this unit.
            SelectionManager.Instance.SelectObject(_unit.SelectableObject);
            SelectionManager.Instance.SelectUnitAction(this);

            // Wait for the picked object result.
            if (_pickedObject != null)
            {
                Unit chosenUnit = _pickedObject.GetComponent<Unit>();
                Garrison targetGarrison = target.GetCell().Structure.Garrison;
                // The chosen unit's own storage animator is optional and is looked up including
                // inactive children.
                IUnitStorageAnimator targetAnimator = chosenUnit.GetComponentInChildren<IUnitStorageAnimator>(true);

                base.ApplyCost();

                VoiceOverManager.PushVO("Bark_Yes");
                if (!CommandManager.Instance.InstantExecution)
                {
                    if(_transportAnimator != null)
                    {
                        if (targetAnimator != null)
                        {
                            // The chosen unit's pre-load animation runs alongside the transport's
                            // and is not awaited.
                            StartCoroutine(targetAnimator.PlayPreLoadAnimation());
                        }
                        yield return StartCoroutine(_transportAnimator.PlayPreLoadAnimation(chosenUnit, target));
                    }

                    if (targetAnimator != null)
                    {
                        yield return StartCoroutine(targetAnimator.PlayTransferAnimation(targetGarrison, _storage));
                    }

                    // The garrison-to-storage transfer happens after the transfer animation. In
                    // instant execution it happens directly, with no animations.
                    targetGarrison.TransferStoredUnit(chosenUnit, _storage);

					if (_transportAnimator != null)
					{
						yield return StartCoroutine(_transportAnimator.PlayPostLoadAnimation(chosenUnit));
					}
                }
                else
                {
                    targetGarrison.TransferStoredUnit(chosenUnit, _storage);
                }
            }
        }
    }
}
