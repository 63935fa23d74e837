/// <summary>The awards a player can earn, one per kind of award condition; the names are also the Steam achievement ids.</summary>
public enum AwardType
{
    AirstrikeCount,
    CasualtyCount,
    CompleteLevel,
    DeliveredAidCount,
    DisarmedMineCount,
    HealedUnitCount,
    IncreasingHM,
    MaxVillageHM,
    MinHeartsAndMinds,
    OperationalUnitCount,
    RankAndScore,
    RotatedUnitCount,
    SnipeActionCount,
    StructureCount,
    TrainedUnitCount,
    UnitCount,
    UnitHandoverCount,
    VictoryCount
}
