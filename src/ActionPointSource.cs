/// <summary>Where a unit's action points come from: its own, the structure it is in, or a fixed amount.</summary>
public enum ActionPointSource
{
    Local,
    Parent,
    Fixed
}
