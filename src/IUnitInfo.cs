/// <summary>A UI element that displays one cell object.</summary>
public interface IUnitInfo
{
    void SetCellObject(CellObject cellObject);
}
