/// <summary>Changes a combat strength (attacking or defending).</summary>
public interface ICombatStrengthModifier
{
    float ModifyCombatStrength(float inputStrength);
}
