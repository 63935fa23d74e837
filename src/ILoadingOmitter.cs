/// <summary>Can keep its unit from being loaded into a transport.</summary>
public interface ILoadingOmitter
{
    bool CanLoadUnit { get; }
}
