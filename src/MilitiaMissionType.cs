/// <summary>The missions the militia launches (probabilities are indexed in this order).</summary>
public enum MilitiaMissionType
{
    Intimidation,
    Opium,
    IED
}
