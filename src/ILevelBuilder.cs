/// <summary>Builds the level of a scene: its cell grid, terrain and map objects.</summary>
public interface ILevelBuilder
{
    bool IsReady { get; }
    void Initialize();
    void SpawnObjects();
}
