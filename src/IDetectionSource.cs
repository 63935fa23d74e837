/// <summary>Something that makes a detectable detected for one player, in one way.</summary>
public interface IDetectionSource
{
    string name { get; }
    PlayerType DetectingPlayerType { get; }
    DetectionType DetectionType { get; }
}
