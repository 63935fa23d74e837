/// <summary>A component of a cell object told before and after the object registers with its cell.</summary>
public interface ICellRegistrationListener
{
    void PreCellRegistration(CellObject cellObject);
    void PostCellRegistration();
}
