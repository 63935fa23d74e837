/*
 * Decides which cells a forward operating base may be placed on when this build action targets a
 * cell. Viable cells are computed lazily on the first lookup and cached in a list. The cache is
 * cleared when the action is deselected or an object is spawned, so the next lookup rebuilds it
 * against the bases and villages present then.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildFOBAction : BuildCellObjectAction, ISelectable
{
	[SerializeField]
	private int _minDistanceFromVillage = 3;
	[SerializeField]
	private int _minDistanceFromFOB = 4;

	private List<Cell> _viableCells = new List<Cell>();

	public override string SaveClassName
	{
		get
		{
			// Joins the runtime type name and the prefab name, so a prefab named X gives
			// BuildFOBAction_X and each prefab variant saves under its own name.
			return string.Format("{0}_{1}", GetType().Name, _prefab.name);
		}
	}

	public override ITargetable GetTargetAtCell(Cell targetCell)
	{
		// An empty list doubles as the not-yet-computed marker, so if no cell qualifies the scan
		// reruns on every lookup.
		if(_viableCells.Count == 0)
		{
			CalculateViableCells();
		}
		
		if(_viableCells.Contains(targetCell))
		{
			return targetCell;
		}

		return null;
	}

	public void OnSelected()
	{
	}

	public void OnDeselected()
	{
		_viableCells.Clear();
	}
	
	protected override void PostProcessSpawnedObject(CellObject cellObject, Cell cell)
	{
		// Dropping the cache forces the next lookup to rescan against the structures present at
		// that time.
		_viableCells.Clear();
	}

	private void CalculateViableCells()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<Cell> allCells = CellManager.Instance.AllCells;
		HashSet<Cell> noBuildZone = new HashSet<Cell>();
		List<Cell> circleCells = new List<Cell>();
		Base[] baseList = FindObjectsOfType<Base>();
		for(int i = 0; i < baseList.Length; i++)
		{
			CellManager.Instance.GetCellsInRadius(circleCells, baseList[i].Structure.Cell, _minDistanceFromFOB, true);
			for(int j = 0; j < circleCells.Count; j++)
			{
				noBuildZone.Add(circleCells[j]);
			}
		}
		Village[] villagesList = FindObjectsOfType<Village>();
		for(int i = 0; i < villagesList.Length; i++)
		{
			CellManager.Instance.GetCellsInRadius(circleCells, villagesList[i].Structure.Cell, _minDistanceFromVillage, true);
			for(int j = 0; j < circleCells.Count; j++)
			{
				noBuildZone.Add(circleCells[j]);
			}
		}
		// A cell is viable only if the base class allows building there and it lies outside every
		// exclusion radius gathered above.
		for(int i = 0; i < allCells.Count; i++)
		{
			if(CanBuildOnCell(allCells[i]) && !noBuildZone.Contains(allCells[i]))
			{
				_viableCells.Add(allCells[i]);
			}
		}
	}
}
