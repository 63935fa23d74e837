/// <summary>A component of a cell object told when the object is removed from the map.</summary>
public interface ICellObjectLifetime
{
    void OnRemove();
}
