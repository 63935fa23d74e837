/// <summary>A cell object that may carry a Detectable.</summary>
public interface IDetectable
{
    bool HasDetectable { get; }
    Detectable Detectable { get; }
}
