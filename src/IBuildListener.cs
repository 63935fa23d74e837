/// <summary>Told when its cell object has been built.</summary>
public interface IBuildListener
{
    void OnBuilt();
}
