/// <summary>
/// A grid cell that tells whether it holds data; invalid cells count as empty.
/// </summary>
public interface IHexGridValidator
{
    bool IsValid();
}
