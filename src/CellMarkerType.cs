/// <summary>The kinds of marker drawn on highlighted cells.</summary>
public enum CellMarkerType
{
    Target,
    Attack
}
