/// <summary>A component of a cell object told when the object occupies or leaves a cell.</summary>
public interface ICellObjectOccupationListener
{
    void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell);
}
