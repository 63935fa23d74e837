/// <summary>Told when a unit enters or leaves the cell of this object.</summary>
public interface ICellMovementListener
{
    void OnUnitEnteredMyCell(Unit unit);
    void OnUnitExitedMyCell(Unit unit);
}
