/*
 * Lets a structure be built only on a buildable cell next to a ForwardOperatingBase. If any
 * neighbouring base already has an extension, the fixed surcharge is added to the cost.
 */
using UnityEngine;

public class BuildFOBExtensionAction : BuildCellObjectAction, ITooltipCost
{
	[SerializeField]
	private int _additionalBuildCost = 750;

	public override ITargetable GetTargetAtCell(Cell targetCell)
	{
		if(CanBuildOnCell(targetCell))
		{
			Cell[] nCells = CellManager.Instance.GetNeighbours(targetCell);
			for(int i = 0; i < nCells.Length; i++)
			{
				if(nCells[i].HasStructure)
				{
					ForwardOperatingBase forwardOperatingBase = nCells[i].Structure.GetComponent<ForwardOperatingBase>();
					if(forwardOperatingBase != null)
					{
						// Returns the cell as soon as one neighbouring structure carries a
						// ForwardOperatingBase, without checking the rest.
						return targetCell;
					}
				}
			}
		}

		return null;
	}

	public override int GetPoliticalPointsCost(ITargetable target)
	{
		if(target != null)
		{
			Cell cell = target.GetCell();
			if(CanBuildOnCell(cell))
			{
				Cell[] nCells = CellManager.Instance.GetNeighbours(cell);
				for(int i = 0; i < nCells.Length; i++)
				{
					ForwardOperatingBase forwardOperatingBase = null;
					if(nCells[i].HasStructure 
						&& nCells[i].Structure.TryGetComponent<ForwardOperatingBase>(out forwardOperatingBase) 
						&& forwardOperatingBase.HasExtension)
					{
						// For example, a base cost of 1000 becomes 1750 with the default surcharge
						// of 750.
						return base.GetPoliticalPointsCost(target) + _additionalBuildCost;
					}
				}
			}
		}

		// Null targets, unbuildable cells and cells with no extended base nearby pay only the base
		// cost.
		return base.GetPoliticalPointsCost(target);
	}

	public override string GetTooltipText ()
	{
		return "Construct " + _prefab.name + " Extension";
	}

	public string GetCostTooltip()
	{
		return string.Format("{0} + {1} for additional extensions", Symbol.GetCostString(PoliticalPointsCost), Symbol.GetCostString(_additionalBuildCost));
	}
}
