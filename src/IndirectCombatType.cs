/// <summary>The kinds of indirect attack, each with its own animation.</summary>
public enum IndirectCombatType
{
    RPG,
    Snipe,
    Claymore
}
