/// <summary>The kinds of structure, used in masks and filters (bit n = value n).</summary>
public enum StructureType
{
    Village,
    Road,
    River,
    OpiumCrop,
    MaintenanceYard,
    FieldHospital
}
