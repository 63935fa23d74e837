using System.Collections.Generic;
using UnityEngine;

/// <summary>An area of the map for scenario scripts: the hex cells within a radius of the cell this object stands on.</summary>
public class Zone : MonoBehaviour
{
    // cells up to this many steps from the centre cell belong to the zone (0 = the centre cell only)
    [SerializeField] private int _radius;

    private HexCoordinate Centre => HexCoordinate.FromCartesian(transform.position);

    public bool Contains(HexCoordinate coordinate)
    {
        return Centre.DistanceTo(coordinate) <= _radius;
    }

    /// <summary>Adds the coordinates of the zone's cells on the grid to the list, in random order.</summary>
    public void GetRandomHexCoordinates(List<HexCoordinate> coordinates)
    {
        List<Cell> cells = SingletonBehaviour<CellManager>.Instance.GetCellsInRadius(Centre, _radius, true);
        List<HexCoordinate> zoneCoordinates = cells.ConvertAll(cell => cell.Coordinate);
        zoneCoordinates.Shuffle();
        coordinates.AddRange(zoneCoordinates);
    }
}
