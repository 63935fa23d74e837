/// <summary>The terrain of a map cell; water does not spread onto Stone and the types after it.</summary>
public enum TerrainType
{
    Plains,
    Crop,
    Rocks,
    River,
    Stone,
    Mountains,
    Road,
    Highway,
    Base,
    Village
}
