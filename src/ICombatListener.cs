/// <summary>Told when its unit attacks directly or indirectly, and when an indirect attack hits.</summary>
public interface ICombatListener
{
    void OnDirectCombatAction(CellObject aggressor, CellObject defender);
    void OnIndirectCombatAction(CellObject aggressor, CellObject defender);
    void OnIndirectCombatActionHit(CellObject aggressor, CellObject defender);
}
