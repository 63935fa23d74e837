/// <summary>The kinds of unit a player can field.</summary>
public enum UnitType
{
    Infantry,
    SpecialForces,
    MineProtectedPersonnelCarrierVehicle,
    TowedArtillery,
    AttackHelicopter,
    MediumLiftHelicopter,
    HeavyLiftHelicopter
}
