/// <summary>A component under a decal told when the decal has rebuilt.</summary>
public interface IDecalDependant
{
    void OnDecalUpdated();
}
