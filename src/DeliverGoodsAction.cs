using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Allows the unit to deliver certain goods.
/// </summary>
[RequireComponent(typeof(GoodsTransport), typeof(CollectGoodsAction))]
public class DeliverGoodsAction : PathedUnitAction
{
    // PUBLIC FIELDS

    /// <summary>
    /// The goods type that this action is responsible for, should be unique for each DeliverGoodsAction on a unit.
    /// </summary>
    [Tooltip("The goods type that this action is responsible for, should be unique for each DeliverGoodsAction on a unit.")]
    [SerializeField]
    private GoodsType _goodsType;

    /// <summary>
    /// Whether or not the unit should try to return to the HQ upon completing a delivery of this type.
    /// </summary>
    [Tooltip("Whether or not the unit should try to return to the HQ upon completing a delivery of this type.")]
    [SerializeField]
    private bool _returnToHQOnComplete;

    // PRIVATE MEMBERS

    private GoodsTransport _goodsTransport;
    private CollectGoodsAction _collectGoodsAction;
    private UnitStorage _unitStorage;
    private GoodsConsumer _pickedObject;

    /// <summary>
    /// Specifies if this action can be used if the player has insufficient political points.
    /// </summary>
    [Tooltip("Specifies if this action can be used if the player has insufficient political points.")]
    [SerializeField]
    private bool _politicalPointsAllowDeficitSpend = true;

    /// <summary>
    /// The message to report if a unit is already at full supply.
    /// </summary>
    [Tooltip("The message to report if a unit is already at full supply.")]
    [SerializeField]
    private string _unitAlreadyAtFullSupplyMessage = "Unit already at full supply.";

    /// <summary>
    /// Gets the name of the class to use for saving and loading.
    /// </summary>
    public override string SaveClassName
    {
        // The goods type is appended so that several DeliverGoodsAction components on one unit
        // save under distinct names, e.g. the base name plus "_Supply".
        get { return string.Format("{0}_{1}", base.SaveClassName, _goodsType); }
    }

    /// <summary>
    /// Gets the type of goods that this action is responsible for.
    /// </summary>
    public GoodsType GoodsType
    {
        get { return _goodsType; }
    }

    /// <summary>
    /// Gets a value indicating whether the action can be used if the player does not have enough 
    /// political points to cover the cost.
    /// </summary>
    public override bool PoliticalPointsAllowDeficitSpend
    {
        get { return _politicalPointsAllowDeficitSpend; }
    }

    /// <summary>
    /// Gets whether or not the unit should try to return to the HQ upon completing a delivery of this type.
    /// </summary>
    public bool ReturnToHQOnComplete
    {
        get { return _returnToHQOnComplete; }
    }

    /// <summary>
    /// Gets whether the unit is within range of the right goods storage to collect new goods of the correct type.
    /// </summary>
    public bool NearGoodsStorage()
    {
        // Only the structure on the unit's own cell is checked, and it must be a supply point for
        // this exact goods type.
        if (Unit.Cell.HasStructure)
        {
            List<GoodsStorage> goodsStorages = new List<GoodsStorage>();
            Unit.Cell.Structure.GetComponents(goodsStorages);
            for (int i = 0; i < goodsStorages.Count; i++)
            {
                if (goodsStorages[i].GoodsType == GoodsType && goodsStorages[i].IsSupplyPoint)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Called by the CellObject after it has been assigned to a cell before it happens
    /// physically in the world. This is where CellObjects can obtain references to required
    /// components implementing ICellObjectScripts and CellObjectOptions before any logic
    /// is activated.
    /// </summary>
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _goodsTransport = GetComponent<GoodsTransport>();
        _unitStorage = GetComponent<UnitStorage>();

        // Find the CollectGoodsAction that is responsible for the same GoodsType that this unit can deliver.
        List<CollectGoodsAction> collectGoodsActions = new List<CollectGoodsAction>();
        GetComponents(collectGoodsActions);
        // Find yields null when no CollectGoodsAction has this goods type; the cost, order and
        // collect code use this reference whenever no goods of this type are carried.
        _collectGoodsAction = collectGoodsActions.Find((CollectGoodsAction g) => g.GoodsType == _goodsType);
    }

    /// <summary>
    /// Gets the tooltip text to display when hovering over the UI button for this action.
    /// </summary>
    /// <returns>The requested text.</returns>
    public override string GetTooltipText()
    {
        if (_goodsType == GoodsType.Supply)
        {
            return "Re-supply FOB";
        }

        return "Deliver " + StringUtils.Titelize(_goodsType.ToString()).ToLower();
    }

    /// <summary>
    /// Gets the political points cost for performing this action upon the specified target.
    /// This overloaded version is meant for getting the value for displaying on UI buttons etc.
    /// </summary>
    /// <param name="target">The target of the action.</param>
    /// <returns>The requested political points cost.</returns>
    public override int GetPoliticalPointsCost(ITargetable target)
    {
        // Already carrying this type means no collection is needed, so delivering is free;
        // otherwise the cost is that of the matching collect action.
        return _goodsTransport.HasStoredGoods(_goodsType) ? 0 : _collectGoodsAction.GetPoliticalPointsCost(target);
    }

    /// <summary>
    /// Gets whether the action can be performed by the unit at this moment in time.
    /// </summary>
    /// <returns>A value indicating whether or not the action can be performed.</returns>
    public override bool CanBePerformedNow()
    {
        // This action should not work if there are stored units since the units can consume the goods 
        // instead of the structures if the units have goods recievers supporting the correct type.
        if (_unitStorage != null && _unitStorage.HasStoredUnits)
        {
            return false;
        }

        // Carrying goods of another type blocks this action; carrying none requires standing at a
        // matching supply point to collect first.
        if (!_goodsTransport.IsEmpty)
        {
            return _goodsTransport.StoredGoodsType == _goodsType && base.CanBePerformedNow();
        }

        return NearGoodsStorage() && base.CanBePerformedNow();
    }

    /// <summary>
    /// Gets a valid target for this action at the specified cell.
    /// </summary>
    /// <param name="cell">The cell to search for a valid target.</param>
    /// <returns>The requested target, or null if no valid target for this action exists at the specified cell.</returns>
    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Targets are tried in order: other allied units on the cell, then the structure, then
        // units garrisoned in it, and finally the cell itself.
        if (CanPerformFromAdjacentCells(targetCell) || _moveAction.CanOccupyCell(targetCell, false))
        {
            // Check if allied units can recieve goods.
            List<Unit> alliedUnits = targetCell.GetAllUnits(Unit.Player);
            for (int i = 0; i < alliedUnits.Count; i++)
            {
                if (alliedUnits[i] != Unit)
                {
                    IGoodsReciever[] goodsRecievers = alliedUnits[i].GetComponents<IGoodsReciever>();
                    for (int j = 0; j < goodsRecievers.Length; j++)
                    {
                        if (goodsRecievers[j].CanRecieveGoodsNow(_goodsType))
                        {
                            return alliedUnits[i];
                        }
                    }
                }
            }

            // Check for friendly structures that can recieve goods points.
            if (targetCell.HasStructure && _goodsType != GoodsType.Rations)
            {
                IGoodsReciever[] goodsRecievers = targetCell.Structure.GetComponents<IGoodsReciever>();
                for (int i = 0; i < goodsRecievers.Length; i++)
                {
                    if (goodsRecievers[i].CanRecieveGoodsNow(_goodsType))
                    {
                        return targetCell.Structure;
                    }
                }
            }

            // If the cell only has a structure, check any garrisoned units in the structure.
            if (targetCell.HasStructure && targetCell.Structure.HasGarrison && targetCell.Structure.Garrison.HasStoredUnits)
            {
                var storedUnits = targetCell.Structure.GetCell().Structure.Garrison.StoredUnits;
                for (int i = 0; i < storedUnits.Count; i++)
                {
                    var goodsRecievers = storedUnits[i].GetComponents<IGoodsReciever>();
                    for (int j = 0; j < goodsRecievers.Length; j++)
                    {
                        if (goodsRecievers[j].CanRecieveGoodsNow(_goodsType))
                        {
                            // The structure is returned rather than the garrisoned unit; the
                            // choice between structure and units is made in ExecutionRoutine.
                            return targetCell.Structure;
                        }
                    }
                }
            }

            // Target the cell as fallback for deliver at.
            return targetCell;
        }
        else
        {
            Debug.Log("Can't occupy cell");
        }
        return null;
    }

    /// <summary>
    /// Calculates the path needed to fulfill this action upon the specified target.
    /// </summary>
    /// <param name="target">The target of the order.</param>
    /// <returns>True if the order could be calculated, otherwise false.</returns>
    public override bool CalculatePath(ITargetable target)
    {
        // Any non-cell result counts as a unit here, structures included; only the bare-cell
        // fallback forces the unit onto the cell itself instead of acting from an adjacent one.
        bool targetIsUnit = !(GetTargetAtCell(target.GetCell()) is Cell);

        if (_goodsTransport.HasStoredGoods(_goodsType))
        {
            _order = new UnitOrder(this, target, CanPerformFromAdjacentCells(target.GetCell()) && targetIsUnit, false);
            return _order.IsValid;
        }
        else
        {
            // Cleared first so a failed check leaves no previous order behind.
            _order = null;

            if (!NearGoodsStorage())
            {
                return false;
            }

            // Not carrying goods: the order first collects from the storage structure under the
            // unit, then delivers, so both steps share one path.
            _order = new UnitOrder(_collectGoodsAction, Unit.Cell.Structure, CanPerformFromAdjacentCells(target.GetCell()), false);
            _order.AddAction(this, target, CanPerformFromAdjacentCells(target.GetCell()) && targetIsUnit, false);
            return _order.IsValid;
        }
    }

    /// <summary>
    /// Makes the highlight world group display cells where the action can be performed.
    /// </summary>
    public override void HighlightCells()
    {
        List<Cell> reachableCells = Retro.Collections.ListPool<Cell>.Get();
        SingletonBehaviour<Pathfinder>.Instance.GetReachableCells(_moveAction, true, CanPerformFromAdjacentCells, reachableCells, 0);
        // Cells whose only target is the bare-cell fallback are dropped, so markers appear only
        // where something can receive the goods.
        reachableCells.RemoveAll((Cell c) =>
        {
            ITargetable target = GetTargetAtCell(c);
            return target == null || target is Cell;
        });
        SingletonBehaviour<GameCamera>.Instance.HighlightWorld.AddMarkers(reachableCells, CellMarkerType.Target);
        Retro.Collections.ListPool<Cell>.Release(reachableCells);
    }

    /// <summary>
    /// Called when a cell that this action can be performed upon is clicked.
    /// </summary>
    /// <param name="target">The target that was clicked.</param>
    public override void OnTargetClicked(ITargetable target)
    {
        UnitMission mission = null;
        Structure structure = target as Structure;
        if (structure != null)
        {
            if (_goodsTransport.HasStoredGoods(_goodsType))
            {
                // _order is the one built by CalculatePath for this target; a single-cell order
                // runs immediately as a command.
                if (_order.IsSingleCell)
                {
                    SingletonBehaviour<CommandManager>.Instance.AddCommand(new TargetableUnitActionCommand(this, structure), Unit.Player);
                }
                else
                {
                    mission = new UnitMission(Unit);
                    // Otherwise the unit first moves to the end of the computed path, and
                    // GotoTarget then appends the delivery itself.
                    mission.AddCommand(new TargetableUnitActionCommand(_moveAction, _order.CurrentAction.Path.Destination));
                }
            }
            else if (NearGoodsStorage())
            {
                mission = new UnitMission(Unit);
                // Not carrying goods: collect from the storage under the unit first; GotoTarget
                // then appends the delivery.
                mission.AddCommand(new TargetableUnitActionCommand(_collectGoodsAction, Unit.Cell.Structure));
            }
        }
        else
        {
            if (!_goodsTransport.IsEmpty)
            {
                if (_order.IsSingleCell)
                {
                    SingletonBehaviour<CommandManager>.Instance.AddCommand(new TargetableUnitActionCommand(this, target), Unit.Player);
                }
                else
                {
                    // This mission gets only what GotoTarget adds: a move for a cell target,
                    // otherwise this action.
                    mission = new UnitMission(Unit);
                }
            }
            else if (NearGoodsStorage())
            {
                mission = new UnitMission(Unit);
                mission.AddCommand(new TargetableUnitActionCommand(_collectGoodsAction, Unit.Cell.Structure));
            }
        }

        if (mission != null)
        {
            // Added last so that any collect or move commands already in the mission run before
            // the delivery.
            GotoTarget(target, mission);
            Unit.AI.StartMission(mission);
        }
    }

    private void GotoTarget(ITargetable target, UnitMission mission)
    {
        // Delivering to a bare cell is just a move onto it.
        if (target is Cell)
        {
            mission.AddCommand(new TargetableUnitActionCommand(_moveAction, target));
        }
        else
        {
            mission.AddCommand(new TargetableUnitActionCommand(this, target));
        }
    }

    /// <summary>
    /// The execution of the main logic of the unit action.
    /// </summary>
    /// <param name="target">The target of the action.</param>
    /// <returns>The IEnumerator performing the execution.</returns>
    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        IGoodsReciever goodsReciever = null;
        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);

        // Structure target, let the player pick which structure or garrisoned unit to move the goods to.
        var structure = target as Structure;
        if (structure != null)
        {
            if (structure.HasGarrison && structure.Garrison.HasStoredUnits)
            {

                // Check which objects can recieve the goods.
                List<SelectableObject> pickableObjects = new List<SelectableObject>();
                var storedUnits = target.GetCell().Structure.Garrison.StoredUnits;
                var goodsRecievers = structure.GetComponents<IGoodsReciever>();
                for (int i = 0; i < goodsRecievers.Length; i++)
                {
                    if (goodsRecievers[i].CanRecieveGoodsNow(_goodsType))
                    {
                        pickableObjects.Add(structure.SelectableObject);
                        break;
                    }
                }
                for (int i = 0; i < storedUnits.Count; i++)
                {
                    goodsRecievers = storedUnits[i].GetComponents<IGoodsReciever>();
                    for (int j = 0; j < goodsRecievers.Length; j++)
                    {
                        if (goodsRecievers[j].CanRecieveGoodsNow(_goodsType))
                        {
                            pickableObjects.Add(storedUnits[i].SelectableObject);
                        }
                    }
                }

                _pickedObject = null;

                // With no candidates the target stays the structure, and the receiver check below
                // reports full supply.
                if (pickableObjects != null && pickableObjects.Count > 0)
                {
                    // If only the specified structure can recieve the goods, then this is skipped.
                    if (pickableObjects.TrueForAll(p => p == structure.SelectableObject))
                    {
                        target = structure;
                    }
                    else
                    {
                        SingletonBehaviour<UIManager>.Instance.ObjectPickerDialog.Populate(pickableObjects, OnObjectPicked, false, string.Format("Deliver {0}", GoodsType));
                        // Polls once per frame until the picker dialog closes.
                        while (SingletonBehaviour<UIManager>.Instance.ObjectPickerDialog.IsShowing)
                        {
                            yield return null;
                        }
                        // OnObjectPicked sets this only for a selection that can receive this
                        // goods type now; null means the dialog closed without such a pick, and
                        // the routine ends with the goods still carried.
                        if (_pickedObject != null)
                        {
                            target = _pickedObject.Unit;
                        }
                        else
                        {
                            target = null;
                            yield break;
                        }
                    }
                }
            }
        }

        // A cell target skips the receiver lookup, so goodsReciever stays null and the goods below
        // are unstored without anything receiving them.
        if (target is MonoBehaviour)
        {
            IGoodsReciever[] goodsRecievers = (target as MonoBehaviour).GetComponents<IGoodsReciever>();
            for (int i = 0; i < goodsRecievers.Length; i++)
            {
                if (goodsRecievers[i].CanRecieveGoodsNow(_goodsType))
                {
                    goodsReciever = goodsRecievers[i];
                    break;
                }
            }

            // No receiver accepts this type, so the routine stops before unstoring and the unit
            // keeps its goods.
            if (goodsReciever == null)
            {
                SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(SingletonBehaviour<GameManager>.Instance.KeywordRegistry.ReplaceKeywords(_unitAlreadyAtFullSupplyMessage), transform.position);
                yield break;
            }
        }

        // The short pause is skipped when commands execute instantly.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            yield return new WaitForSeconds(0.25f);
        }

        // Unstore the goods in the mean time.
        _goodsTransport.UnstoreGoods();

        if (goodsReciever != null)
        {
            // Units receive 100 and structures 1 per delivery; a structure target, or a cell that
            // held only the structure, gets 1, while a garrisoned unit picked from the dialog gets
            // 100.
            goodsReciever.RecieveGoods(_goodsType, target is Unit ? 100 : 1);
        }
    }

    protected void OnObjectPicked(SelectableObject selection)
    {
        IGoodsReciever[] goodsRecievers = selection.GetComponents<IGoodsReciever>();
        for (int i = 0; i < goodsRecievers.Length; i++)
        {
            if (goodsRecievers[i].CanRecieveGoodsNow(_goodsType))
            {
                // If the selection has no GoodsConsumer, GetComponent returns null and the routine
                // treats the pick as cancelled.
                _pickedObject = selection.GetComponent<GoodsConsumer>();
            }
        }
    }
}
