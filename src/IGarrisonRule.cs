/// <summary>Decides whether a unit may leave its garrison now.</summary>
public interface IGarrisonRule
{
    bool CanDegarrison();
}
