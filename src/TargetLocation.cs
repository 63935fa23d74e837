/// <summary>Where the enemy places mines and ambushes (probabilities are indexed in this order).</summary>
public enum TargetLocation
{
    Highway,
    Road,
    Village
}
