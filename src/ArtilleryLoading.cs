/*
 * Loading rule for an artillery unit that decides whether transports may carry it, which cells it
 * may be unloaded onto, and which adjacency rule the transport uses when unloading it.
 * HighlightCells marks reachable cells that pass CanUnloadOnCell. The base class asks
 * GetUnloadAdjacencyRuleOverride only when its override flag is set.
 */
using UnityEngine;

public class ArtilleryLoading : CustomLoadingRule
{
	[Tooltip("Whether or not this artillery unit can be transported by other units.")]
	[SerializeField]
	private bool _canBeLoaded;

	[Header("Adjacency Rule Overrides")]
	[Tooltip("If overriding, the new adjacency rule that should be applied to the transport unit when unloading in the same occupancy type.")]
	[ExposeIf("_overrideUnloadingAdjacencyRule")]
	[SerializeField]
	private AdjacencyRule _sameOccupancyOverride;
	[Tooltip("If overriding, the new adjacency rule that should be applied to the transport unit when unloading in a different occupancy type.")]
	[ExposeIf("_overrideUnloadingAdjacencyRule")]
	[SerializeField]
	private AdjacencyRule _defaultOverride;

	private static AdjacencyTest _adjacencyTest;

	public override void HighlightCells(Unit unit)
	{
		if (unit.HasMoveAction)
		{
			// The pooled list goes back to the pool right after the markers are added, so it is
			// not used past Release.
			var cellList = Retro.Collections.ListPool<Cell>.Get();
			Pathfinder.Instance.GetReachableCells(unit.MoveAction, true, (cell) => { return false; }, cellList);
			// A reachable cell is kept only if it has an ArtilleryPit or Headquarters structure
			// and no unit in this artillery's occupancy type.
			cellList.RemoveAll((c) => { return !CanUnloadOnCell(c); });

			GameCamera.Instance.HighlightWorld.AddMarkers(cellList, CellMarkerType.Target);

			Retro.Collections.ListPool<Cell>.Release(cellList);
		}
	}

	public override AdjacencyRule GetUnloadAdjacencyRuleOverride(UnloadUnitAction unloadAction, Cell targetCell)
	{
		var occupancyType = Unit.CurrentOccupancyType;

		// If the unloading unit's occupancy type equals this unit's, _sameOccupancyOverride is
		// returned; otherwise _defaultOverride is returned.
		if (unloadAction.Unit.CurrentOccupancyType == occupancyType)
		{
			return _sameOccupancyOverride;
		}
		else
		{
			return _defaultOverride;
		}
	}

	public override bool CanUnloadOnCell(Cell cell)
	{
		if (cell.HasStructure)
		{
			if (cell.Structure.HasComponent<ArtilleryPit>() || cell.Structure.HasComponent<Headquarters>())
			{
				if (!cell.HasUnit(_unit.CurrentOccupancyType))
				{
					return true;
				}
			}
		}

		return false;
	}

	public override bool CanUnitBeLoaded(Unit transportUnit)
	{
		return _canBeLoaded;
	}
}
