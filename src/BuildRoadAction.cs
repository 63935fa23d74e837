using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using InControl;

/// <summary>
/// An action performed by a unit that causes a road to be built on the map.
/// Implements the BuildCellObjectAction class to support approach and recursive paths.
/// </summary>
[RequireComponent(typeof(MoveAction))] // We use the MoveAction to determine if action can be performed on cells
public class BuildRoadAction : BuildCellObjectAction
{
    /// <summary>
    /// Only allow construction of this structure next to one of these terrain types.
    /// </summary>
    [Tooltip("Ensures that new roads must be constructed next to one of these existing terrain types.")]
    [SerializeField][EnumMask] private TerrainType _canBeConstructedNextToMask
        = EnumMask.GetMask<TerrainType>(TerrainType.Base, TerrainType.Village, TerrainType.Highway, TerrainType.Road);

    public override bool CanBePerformedNow()
    {
        if (Unit.Cell == null)
        {
            return false;
        }
        
        bool adjacentToRoadCheck = false;
            // for things like bridge constructions, where the unit lands on the "away" terrain after construction.
        if (_adjacencyRule == AdjacencyRule.NeighbouringCellsOnly || _adjacencyRule == AdjacencyRule.SameCellOrNeighbouringCell)
        {
            List<Cell> neighbouringCells = new List<Cell>();
            SingletonBehaviour<CellManager>.Instance.GetNeighbours(Unit.Cell, neighbouringCells);
            neighbouringCells.Add(Unit.Cell);
                
            for (int i = 0; i < neighbouringCells.Count; i++)
            {
                if (EnumMask.Contains(_canBeConstructedNextToMask, neighbouringCells[i].TerrainType))
                {
                    adjacentToRoadCheck = true;
                    break;
                }
            }
        }
        if (_adjacencyRule == AdjacencyRule.SameCellOnly || _adjacencyRule == AdjacencyRule.SameCellOrNeighbouringCell)
        {
            // for things like road construction, where the unit lands in the road terrain after construction.
            if (EnumMask.Contains(_canBeConstructedNextToMask, Unit.Cell.TerrainType))
            {
                // if it's on a valid terrain, then this counts.
                adjacentToRoadCheck = true;
            }
        }
   

        return adjacentToRoadCheck && base.CanBePerformedNow();
    }

    public override void OnTargetClicked(ITargetable target)
    {
        if (_order.IsSingleCell)
        {
            base.OnTargetClicked(target);
        }
        else
        {
            UnitMission mission = new UnitMission(_unit);

            for (int i = 0; i < _order.TotalLength; i++)
            {     
                if (CanBuildOnCell(_order.PathCells[i]))
                {
                    mission.AddCommand(new TargetableUnitActionCommand(this, _order.PathCells[i]));
                }
            }
            
            if (!_order.PathCells.Contains(target.GetCell()) && CanBuildOnCell(target.GetCell()))
            {
                mission.AddCommand(new TargetableUnitActionCommand(this, target.GetCell()));
            }   
            
            _unit.AI.StartMission(mission);
        }
    }
     
    /// <summary>
    /// Builds a structure on the cell.
    /// </summary>
    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        yield return StartCoroutine(base.ExecutionRoutine(target));
        
        Cell targetCell = target.GetCell();
        if (targetCell != Unit.Cell)
        {
            if (_unit.MoveAction.CalculatePath(targetCell) && targetCell != null)
            {
                _unit.MoveAction.Order.CurrentAction.Path.MakeFree();          
                yield return _unit.MoveAction.Execute(targetCell);
            }
        }
    }
    public override int GetTotalPoliticalPointCost(ITargetable target)
    {
        if (_order.IsSingleCell)
        {
            return base.GetTotalPoliticalPointCost(target);
        }
        else
        {
            int cost = 0;
            for (int i = 0; i < _order.TotalLength; i++)
            {
                if (CanBuildOnCell(_order.PathCells[i]))
                {
                    Cell cell = _order.PathCells[i];
                    ITargetable itarget = GetTargetAtCell(cell);
                    cost += GetPoliticalPointsCost(itarget);
                }
            }
            return cost;
        }

    }
}
