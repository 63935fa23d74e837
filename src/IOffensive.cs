/// <summary>An enemy offensive that launches when its conditions hold.</summary>
public interface IOffensive
{
    bool TryLaunchOffensive();
}
