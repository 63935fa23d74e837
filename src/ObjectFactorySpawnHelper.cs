using UnityEngine;

/// <summary>Marks the container object under which the Object Factory keeps the instances of one prototype.</summary>
public class ObjectFactorySpawnHelper : MonoBehaviour
{
    [ObjectFactoryPrototype]
    public string prototype;
}
