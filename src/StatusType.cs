/// <summary>What a unit's status icon is about; StatusIconDisplay filters on it, InkPot holds an icon for each.</summary>
public enum StatusType
{
    Health,
    Ammo,
    Rations,
    Fuel,
    Storage,
    Highground,
    Ambush,
    Weather
}
