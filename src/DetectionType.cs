/// <summary>How a detectable is detected; Detectable keeps a mask of them (bit n = value n).</summary>
public enum DetectionType
{
    Opponent,
    Combat,
    Intel
}
