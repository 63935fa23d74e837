/// <summary>Something that keeps a unit from being available this turn (a unit lists them while they apply).</summary>
public interface IOmissionSource
{
    string name { get; }
}
