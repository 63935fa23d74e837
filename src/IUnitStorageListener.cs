/// <summary>Told when its unit storage takes in or lets out a unit.</summary>
public interface IUnitStorageListener
{
    void OnUnitStored(Unit unit);
    void OnUnitUnstored(Unit unit, Cell newCell);
}
