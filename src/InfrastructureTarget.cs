/// <summary>The infrastructure the Taliban attack (weights are indexed in this order).</summary>
public enum InfrastructureTarget
{
    Waterworks,
    ForwardOperatingBase,
    Bridge
}
