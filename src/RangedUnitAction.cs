/*
 * Highlights every cell that the subclass reports as in range. Cells holding a valid target get an
 * Attack marker, and all other cells in range get a Target marker.
 */
using System.Collections.Generic;
using Retro.Collections;

public abstract class RangedUnitAction : TargetableUnitAction
{
    public abstract void GetCellsInRange(List<Cell> cells);

    public override void HighlightCells()
    {
        // The pooled list is filled by the subclass and released once the markers are placed.
        var cells = ListPool<Cell>.Get();
        GetCellsInRange(cells);

        for (int i = 0; i < cells.Count; i++)
        {
            if (HasValidTarget(cells[i]))
            {
                SingletonBehaviour<GameCamera>.Instance.HighlightWorld.AddMarker(cells[i], CellMarkerType.Attack);
            }
            else
            {
                SingletonBehaviour<GameCamera>.Instance.HighlightWorld.AddMarker(cells[i], CellMarkerType.Target);
            }
        }

        ListPool<Cell>.Release(cells);
    }
}
