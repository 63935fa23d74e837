/// <summary>The players, in the order PlayerManager keeps them. Friendly and HumanPlayer are older names of Human.</summary>
public enum PlayerType
{
    Human,
    Neutral,
    Enemy,
    Friendly = Human,
    HumanPlayer = Human
}

/// <summary>Who fights whom: the human and the enemy player are opponents; the neutral player is nobody's opponent.</summary>
public static class PlayerTypeExtensions
{
    public static bool IsOpponentOf(this PlayerType playerType, PlayerType otherPlayerType)
    {
        return (playerType == PlayerType.Human && otherPlayerType == PlayerType.Enemy)
            || (playerType == PlayerType.Enemy && otherPlayerType == PlayerType.Human);
    }

    public static bool IsAllyOf(this PlayerType playerType, PlayerType otherPlayerType)
    {
        return playerType == otherPlayerType;
    }
}
