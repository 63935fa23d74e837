/// <summary>Keeps a pool of action points that units draw on.</summary>
public interface IActionPointSource
{
    int StartingPoints { get; }
    int AvailablePoints { get; }

    void ConsumePoints(int points);
}
