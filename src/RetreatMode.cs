/// <summary>Whether a unit disbands when it retreats, or falls back a few cells to the east.</summary>
public enum RetreatMode
{
    Disband,
    Retreat
}
