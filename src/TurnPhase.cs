/// <summary>Where a player is in its turn.</summary>
public enum TurnPhase
{
    Waiting,
    Start,
    Active,
    End
}
