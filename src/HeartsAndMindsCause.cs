/// <summary>Why a village's hearts and minds changed.</summary>
public enum HeartsAndMindsCause
{
    Political,
    Conflict,
    Intimidation,
    VillagesOnHighway,
    Aid,
    VillageVisits,
    Mines
}
