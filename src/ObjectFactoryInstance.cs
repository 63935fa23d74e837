using System;
using UnityEngine;

/// <summary>
/// Marks a GameObject as an instance of an Object Factory prototype and moves it between the pool and the scene.
/// </summary>
[DisallowMultipleComponent]
public class ObjectFactoryInstance : MonoBehaviour
{
    [SerializeField, ObjectFactoryPrototype]
    private string _prototypeName;

    [NonSerialized] public ObjectFactory.ObjectFactoryPrototype prototype;
    [NonSerialized] public ObjectFactory objectFactory;
    [NonSerialized] public ObjectFactoryInstanceState state;
    [NonSerialized] public float timeOfBirth;
    [NonSerialized] public int category;

    public string PrototypeName { get { return prototype != null ? prototype.name : _prototypeName; } }

    public static ObjectFactoryInstance GetOrAdd(GameObject target)
    {
        ObjectFactoryInstance instance = target.GetComponent<ObjectFactoryInstance>();
        return instance != null ? instance : target.AddComponent<ObjectFactoryInstance>();
    }

    public void SetPrototype(ObjectFactory.ObjectFactoryPrototype newPrototype)
    {
        prototype = newPrototype;
        objectFactory = newPrototype.objectFactory;
        category = newPrototype.category;
        _prototypeName = newPrototype.name;
    }

    /// <summary>Puts the instance, inactive, back into its prototype's container.</summary>
    public void Pool()
    {
        state = ObjectFactoryInstanceState.Pooled;
        gameObject.SetActive(false);
        if (prototype != null)
        {
            transform.SetParent(prototype.Container);
        }
    }

    /// <summary>Takes the instance out of the pool for a spawn; a spawned instance taken over is recycled first.</summary>
    public void Fetch()
    {
        if (state == ObjectFactoryInstanceState.Spawned)
        {
            NotifyRecycle();
        }
        state = ObjectFactoryInstanceState.None;
        timeOfBirth = Time.time;
        if (prototype != null)
        {
            prototype.lastSpawn = timeOfBirth;
        }
    }

    public void Spawn()
    {
        state = ObjectFactoryInstanceState.Spawned;
        gameObject.SetActive(true);
        ISpawnable[] spawnables = GetComponentsInChildren<ISpawnable>(true);
        for (int i = 0; i < spawnables.Length; i++)
        {
            spawnables[i].OnSpawn();
        }
    }

    public void Recycle()
    {
        ObjectFactory.RemoveFromTimedRecycler(gameObject);
        if (state == ObjectFactoryInstanceState.Spawned)
        {
            NotifyRecycle();
        }

        if (prototype == null || prototype.recycleBehaviour == ObjectFactory.RecycleBehaviour.Destroy)
        {
            ObjectFactory.Depool(this);
            state = ObjectFactoryInstanceState.None;
            Destroy(gameObject);
            return;
        }

        Pool();
    }

    private void NotifyRecycle()
    {
        ISpawnable[] spawnables = GetComponentsInChildren<ISpawnable>(true);
        for (int i = 0; i < spawnables.Length; i++)
        {
            spawnables[i].OnRecycle();
        }
    }

    private void OnDestroy()
    {
        ObjectFactory.Depool(this);
    }
}
