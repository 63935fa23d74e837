/// <summary>
/// Holds one-character glyphs for game resources; GetCostString puts the political-points glyph
/// before a cost, so 5 gives "$ 5".
/// </summary>
public static class Symbol
{
    public static readonly string Heart = "@";
    public static readonly string PP = "$";
    public static readonly string Rations = "#";
    public static readonly string Fuel = "^";

    public static string GetCostString( int cost )
    {
        return string.Format( "{0} {1}", PP, cost );
    }
}
