/*
 * Builds a bridge on a river cell. CanBuildOnCell accepts a cell only when its terrain is River
 * and at least one neighbour's terrain is in the configured mask. PreProcessTargetCell removes any
 * River structure on the target cell. The execution routine runs the base build and then may move
 * the unit onto the new bridge. TestCell is a separate, stricter check that looks at the two cells
 * on either side of the river along one direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildBridgeAction : BuildCellObjectAction
{
    [Tooltip("Ensures that new briges can only be constructed next to an existing tile of one of these terrain types.")]
    [SerializeField, EnumMask]
    private TerrainType _canBeConstructedNextToMask = EnumMask.GetMask(TerrainType.Base, TerrainType.Village, TerrainType.Highway, TerrainType.Road);

    public override string GetTooltipText()
    {
        return "Construct Bridge";
    }

    protected override bool PreProcessTargetCell(Cell cell)
    {
        // Returns true only when a River structure was found and removed; any other structure, or
        // none, leaves the cell untouched and returns false.
        if (cell.HasStructure && cell.Structure.StructureType == StructureType.River)
        {
            cell.Structure.Remove();
            return true;
        } 
        else
        {
            return false;
        }
    }

    // Used to estimate cost before realising the bridge.
    public bool TestCell(Cell cell, HexCoordinate.Direction direction)
    {
        // The cells one step along the direction and one step against it; either may be null, and
        // then the test fails.
        Cell other = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(cell.Coordinate.GetCoordinateInDirection(direction));
        Cell opposite = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(cell.Coordinate.GetCoordinateInDirection(HexCoordinate.Opposite(direction)));

        TerrainType onRoadMask = EnumMask.GetMask(TerrainType.Road, TerrainType.Highway);
        // The enum is a value type, so setting the Plains flag by ref changes only this local copy
        // and not the serialized mask.
        TerrainType terrain = _canBeConstructedNextToMask;
        EnumMask.SetFlagTrue(ref terrain, TerrainType.Plains);

        // Needs both sides present, at least one side on Road or Highway, and both sides in the
        // widened mask; for example Road with Plains passes, but Village with Plains fails because
        // neither side is a road.
        return
            other != null && opposite != null &&
            (EnumMask.Contains(onRoadMask, other.TerrainType) || EnumMask.Contains(onRoadMask, opposite.TerrainType)) &&
            EnumMask.Contains(terrain, other.TerrainType) && EnumMask.Contains(terrain, opposite.TerrainType);
    }

    protected override bool CanBuildOnCell(Cell cell)
    {
        // Any non-river cell falls through and is rejected; river cells need one qualifying
        // neighbour out of up to six.
        if (cell.TerrainType == TerrainType.River)
        {
            var neighbours = new List<Cell>(6);
            SingletonBehaviour<CellManager>.Instance.GetNeighbours(cell, neighbours);
            for (int i = 0; i < neighbours.Count; i++)
            {
                if (EnumMask.Contains(_canBeConstructedNextToMask, neighbours[i].TerrainType))
                {
                    return true;
                }
            }
        }

        return false;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        // The base build routine finishes completely before the unit tries to move.
        yield return StartCoroutine(base.ExecutionRoutine(target));

        var targetCell = target.GetCell();
		// The unit walks onto the target cell only if this action allows acting from adjacent
		// cells and the move action finds a path there.
		if (CanPerformFromAdjacentCells(targetCell) && _unit.MoveAction.CalculatePath(targetCell) && targetCell != null)
		{
            // We shouldn't be consuming the last action point or else the move action will not do the move. This doesn't make any sense, but move actions apparently
            // only do the partial movement if they don't have new last action point.
			_unit.MoveAction.Order.CurrentAction.Path.MakeFree();

			yield return _unit.MoveAction.Execute(targetCell);
		}
    }
}
