/// <summary>A unit action that attacks.</summary>
public interface ICombatAction
{
    Unit Unit { get; }
}
