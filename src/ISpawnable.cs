/// <summary>A component of an Object Factory instance told when the instance is spawned and when it goes back to the pool.</summary>
public interface ISpawnable
{
    void OnSpawn();
    void OnRecycle();
}
