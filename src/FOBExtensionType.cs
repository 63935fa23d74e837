/// <summary>The kinds of extension built beside a forward operating base (intel map icons are indexed in this order).</summary>
public enum FOBExtensionType
{
    ArtilleryPit,
    FieldHospital,
    MaintenanceYard,
    Helipad
}
