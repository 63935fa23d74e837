/// <summary>
/// The four edges of a map.
/// </summary>
public enum Cardinal4
{
    North,
    East,
    South,
    West
}
