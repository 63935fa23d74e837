/*
 * Base for per-unit loading rules that can replace a transport's unload adjacency rule; subclasses
 * supply the override, the unload cell test and cell highlighting.
 */
using UnityEngine;

public abstract class CustomLoadingRule : UnitBehaviour
{
	[Tooltip("Whether or not this rule should override the existing unload adjacency rule of the transport unit.")]
	[SerializeField]
	private bool _overrideUnloadingAdjacencyRule;

	public abstract AdjacencyRule GetUnloadAdjacencyRuleOverride(UnloadUnitAction unloadAction, Cell targetCell);
	public abstract bool CanUnloadOnCell(Cell cell);
	public abstract void HighlightCells(Unit loadingUnit);

	/// <summary>
	/// With the override flag off, this falls back to the action's base answer; with it on,
	/// same-cell unloading is allowed for AnyCell or SameCellOrNeighbouringCell.
	/// </summary>
	public bool CanUnloadFromSameCell(UnloadUnitAction unloadAction, Cell targetCell)
	{
		if (_overrideUnloadingAdjacencyRule)
		{
			var r = GetUnloadAdjacencyRuleOverride(unloadAction, targetCell);
			return r == AdjacencyRule.AnyCell || r == AdjacencyRule.SameCellOrNeighbouringCell;
		}
		else
		{
			return unloadAction.BaseCanPerformFromSameCell;
		}
	}

	public bool CanUnloadFromAdjacentCell(UnloadUnitAction unloadAction, Cell targetCell)
	{
		if (_overrideUnloadingAdjacencyRule)
		{
			// NeighbouringCellsOnly allows adjacent but not same-cell unloading, so it is accepted
			// here and not in CanUnloadFromSameCell.
			var r = GetUnloadAdjacencyRuleOverride(unloadAction, targetCell);
			return r == AdjacencyRule.AnyCell || r == AdjacencyRule.NeighbouringCellsOnly || r == AdjacencyRule.SameCellOrNeighbouringCell;
		}
		else
		{
			return unloadAction.BaseCanPerformFromAdjacentCells;
		}
	}

	/// <summary>
	/// These defaults return true, so the rule applies and the unit may be loaded unless a subclass
	/// overrides them.
	/// </summary>
	public virtual bool IsApplicableRightNow(Unit transportUnit)
	{
		return true;
	}

	public virtual bool CanUnitBeLoaded(Unit transportUnit)
	{
		return true;
	}
}
