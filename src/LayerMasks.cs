/// <summary>Physics and camera layer masks of the game's layers.</summary>
public static class LayerMasks
{
    public const int Units = 1 << 8;
    public const int Mountains = 1 << 9;
    public const int InfantryAvoidance = 1 << 10;
}
