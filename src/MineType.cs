/// <summary>The kinds of mine the enemy lays.</summary>
public enum MineType
{
    IED,
    BoobyTrap
}
