/// <summary>What political points were gained or spent on.</summary>
public enum PoliticalPointsCause
{
    Political,
    Logistics,
    Infrastructure,
    Conflict,
    Reinforcements,
    Medical
}
