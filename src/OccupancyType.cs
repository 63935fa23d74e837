/// <summary>The slot a unit takes in a cell: on the ground or in the air (one unit per slot); also used as a mask (see EnumMask).</summary>
public enum OccupancyType
{
    Ground,
    Air,
    Any,
    Default = Ground
}
