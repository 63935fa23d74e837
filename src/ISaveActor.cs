/// <summary>An object told by SaveController when a saved game has finished loading.</summary>
public interface ISaveActor
{
    void OnGameLoaded();
}
