/// <summary>Told when its unit is stored in a unit storage and when it leaves it.</summary>
public interface IUnitStoredListener
{
    void OnStored(UnitStorage storage);
    void OnUnstored(Cell newCell);
}
