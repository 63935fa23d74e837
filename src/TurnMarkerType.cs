/// <summary>What a path's turn marker ends on: a move or an action.</summary>
public enum TurnMarkerType
{
    Move,
    Action
}
