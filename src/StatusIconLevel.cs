/// <summary>How urgent a status icon is; InkPot holds a colour for each level.</summary>
public enum StatusIconLevel
{
    Normal,
    Bonus,
    Ally,
    Warning,
    RisingAlert,
    Danger,
    High,
    Critical
}
