/// <summary>The status sprites IconManager holds.</summary>
public enum StatusIconType
{
    Damaged,
    NeedsAmmo,
    NeedsRations,
    NeedsFuel,
    CarryingSupply,
    CarryingAid,
    CarryingAmmo,
    CarryingRations,
    CarryingFuel
}
