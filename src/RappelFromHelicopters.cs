/*
 * Decides where a transport's cargo may rappel down. Unload rules are searched in list order, and
 * the first rule whose terrain mask holds the target cell's terrain supplies the adjacency
 * override. The rule is only used while the transport's occupancy type differs from this rule's
 * unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RappelFromHelicopters : CustomLoadingRule
{
	[Serializable]
	public class UnloadRule
	{
		[Tooltip("If overriding, the new adjacency rule that should be applied to the transport unit when unloading.")]
		[ExposeIf("_overrideUnloadingAdjacencyRule")]
		[SerializeField]
		private AdjacencyRule _unloadAdjacencyRuleOverride;

		[Tooltip("The terrain types that this unit can repel down onto to unload.")]
		[SerializeField]
		[BitField(typeof(TerrainType))]
		private int _unloadableTerrainMask = BitField.GetMask(TerrainType.Plains, TerrainType.Road, TerrainType.Highway, TerrainType.Mountains);

		public int UnloadableTerrainMask => _unloadableTerrainMask;

		public AdjacencyRule UnloadAdjacenctRuleOverride => _unloadAdjacencyRuleOverride;

		public bool CanUnloadOnCell(Cell cell)
		{
			return BitField.Contains(_unloadableTerrainMask, cell.TerrainType);
		}
	}

	[SerializeField]
	private List<UnloadRule> _unloadRules = new List<UnloadRule>();

	/// <summary>
	/// Left empty, so this rule adds no cell highlighting of its own.
	/// </summary>
	public override void HighlightCells(Unit loadingUnit)
	{
	}

	public override AdjacencyRule GetUnloadAdjacencyRuleOverride(UnloadUnitAction unloadAction, Cell targetCell)
	{
		// The first matching rule wins, so order matters when masks overlap; with no match the
		// result is AdjacencyRule.None.
		UnloadRule unloadRule = _unloadRules.Find((UnloadRule r) => r.CanUnloadOnCell(targetCell));
		return unloadRule != null ? unloadRule.UnloadAdjacenctRuleOverride : AdjacencyRule.None;
	}

	public bool CanRappelIntoCell(Cell targetCell)
	{
		UnloadRule unloadRule = _unloadRules.Find((UnloadRule r) => r.CanUnloadOnCell(targetCell));
		// Rappelling needs a matching rule whose override is SameCellOnly; no match, or any other
		// override, gives false.
		return unloadRule != null && unloadRule.UnloadAdjacenctRuleOverride == AdjacencyRule.SameCellOnly;
	}

	public override bool CanUnloadOnCell(Cell cell)
	{
		return _unloadRules.FindIndex((UnloadRule r) => r.CanUnloadOnCell(cell)) >= 0;
	}

	public override bool IsApplicableRightNow(Unit transportUnit)
	{
		// Compares against this loading rule's own unit (_unit); equal occupancy types switch the
		// rule off.
		return transportUnit.CurrentOccupancyType != _unit.CurrentOccupancyType;
	}
}
