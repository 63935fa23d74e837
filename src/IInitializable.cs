/// <summary>Something that the Initializer initializes once the scene is loaded, in InitializerOrder.</summary>
public interface IInitializable
{
    void Initialize();
}
