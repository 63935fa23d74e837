/// <summary>The armies on the map, ordered from the coalition to the insurgents (villages' allegiance thresholds are indexed in this order).</summary>
public enum ArmyType
{
    USArmy,
    AfghanArmy,
    Neutral,
    Militia,
    Taliban
}

/// <summary>Which player controls each army.</summary>
public static class ArmyTypeExtensions
{
    public static PlayerType GetPlayerType(this ArmyType army)
    {
        switch (army)
        {
            case ArmyType.USArmy:
            case ArmyType.AfghanArmy:
                return PlayerType.Human;
            case ArmyType.Militia:
            case ArmyType.Taliban:
                return PlayerType.Enemy;
            default:
                return PlayerType.Neutral;
        }
    }

    public static Player GetPlayer(this ArmyType army)
    {
        return SingletonBehaviour<PlayerManager>.Instance.GetPlayer(army.GetPlayerType());
    }

    public static bool IsHuman(this ArmyType army)
    {
        return army.GetPlayerType() == PlayerType.Human;
    }

    public static bool IsEnemy(this ArmyType army)
    {
        return army.GetPlayerType() == PlayerType.Enemy;
    }
}
