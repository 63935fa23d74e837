/// <summary>Told when its unit completes a mission.</summary>
public interface IMissionComplete
{
    void OnMissionComplete();
}
