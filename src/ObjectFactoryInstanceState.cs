/// <summary>Where an Object Factory instance is: in the pool, fetched but not yet spawned (None), or spawned.</summary>
public enum ObjectFactoryInstanceState
{
    None,
    Pooled,
    Spawned
}
