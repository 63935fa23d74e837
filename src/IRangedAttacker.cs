/// <summary>Something that attacks a defender with a chance of success.</summary>
public interface IRangedAttacker
{
    float GetCombatChance(IDefenderAction defender);
}
