/// <summary>The missions the Taliban launch (probabilities are indexed in this order).</summary>
public enum TalibanMissionType
{
    Ambush,
    VehicleAttack,
    InfrastructureAttack
}
