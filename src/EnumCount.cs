using System;

/// <summary>The number of values of the game's enums, for arrays indexed by them.</summary>
public static class EnumCount
{
    public static readonly int ArmyType = Enum.GetValues(typeof(global::ArmyType)).Length;
    public static readonly int GoodsType = Enum.GetValues(typeof(global::GoodsType)).Length;
    public static readonly int OccupancyType = Enum.GetValues(typeof(global::OccupancyType)).Length;
    public static readonly int TerrainType = Enum.GetValues(typeof(global::TerrainType)).Length;
    public static readonly int UnitType = Enum.GetValues(typeof(global::UnitType)).Length;
}
