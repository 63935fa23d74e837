/// <summary>Broad unit classes, used as indexes and in masks (bit n = value n). Military is an older name of Infantry.</summary>
public enum UnitCategory
{
    Infantry,
    Vehicle,
    Artillery,
    Aircraft,
    Military = Infantry
}
