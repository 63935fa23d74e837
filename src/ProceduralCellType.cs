/// <summary>What a cell of a generated or authored level holds.</summary>
public enum ProceduralCellType
{
    Mountains,
    Plains,
    Cliffs,
    Cave,
    Highway,
    HighwayBridge,
    Road,
    RoadBridge,
    River,
    Lake,
    Village,
    HQ,
    HQUtilities
}
