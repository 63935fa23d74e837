/// <summary>The particle effects a helicopter plays.</summary>
public enum HelicopterEffectType
{
    landing,
    take_off
}
