/*
 * Offers a cell as a waterworks site only when the base build check accepts it and a neighbouring
 * cell holds a village that has no waterworks yet.
 */
using UnityEngine;
using InControl;

public class BuildWaterworksAction : BuildCellObjectAction
{

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        Cell[] cells = SingletonBehaviour<CellManager>.Instance.GetNeighbours(targetCell);
        for (int i= 0; i<cells.Length; i++)
        {
            if(cells[i].HasStructure)
            {
                Village v = cells[i].Structure.GetComponent <Village>();
                // The target returned is the build cell itself rather than the village, so any
                // base target object is discarded.
                if(v != null && !v.HasWaterworks && base.GetTargetAtCell(targetCell) != null)
                {
                    return targetCell;
                }
            }
        }
        return null;
    }

    public override string GetTooltipText()
    {
        return "Construct Waterworks";
    }
}
