using System;
using UnityEngine;

/// <summary>
/// A fetched Object Factory instance waiting to be spawned: set it up with the chained calls, then Spawn() it.
/// Every call is safe when the factory could not supply an instance.
/// </summary>
public class ObjectFactorySpawnHandler
{
    private readonly string _prototypeName;
    private readonly ObjectFactoryInstance _instance;

    public ObjectFactorySpawnHandler(string prototypeName, ObjectFactoryInstance instance)
    {
        _prototypeName = prototypeName;
        _instance = instance;
    }

    public GameObject gameObject { get { return _instance != null ? _instance.gameObject : null; } }

    public static explicit operator GameObject(ObjectFactorySpawnHandler handler)
    {
        return handler.gameObject;
    }

    public ObjectFactorySpawnHandler Spawn()
    {
        if (_instance == null)
        {
            Debug.LogWarningFormat("Object Factory could not spawn '{0}'", _prototypeName);
        }
        else if (_instance.state != ObjectFactoryInstanceState.Spawned)
        {
            _instance.Spawn();
        }
        return this;
    }

    public ObjectFactorySpawnHandler Parent(Transform parent)
    {
        if (_instance != null) _instance.transform.SetParent(parent);
        return this;
    }

    public ObjectFactorySpawnHandler Position(Vector3 position)
    {
        if (_instance != null) _instance.transform.position = position;
        return this;
    }

    public ObjectFactorySpawnHandler Rotation(Quaternion rotation)
    {
        if (_instance != null) _instance.transform.rotation = rotation;
        return this;
    }

    public ObjectFactorySpawnHandler Rotation(Vector3 eulerAngles)
    {
        return Rotation(Quaternion.Euler(eulerAngles));
    }

    public ObjectFactorySpawnHandler LocalPosition(Vector3 position)
    {
        if (_instance != null) _instance.transform.localPosition = position;
        return this;
    }

    public ObjectFactorySpawnHandler LocalRotation(Quaternion rotation)
    {
        if (_instance != null) _instance.transform.localRotation = rotation;
        return this;
    }

    public ObjectFactorySpawnHandler LocalScale(Vector3 scale)
    {
        if (_instance != null) _instance.transform.localScale = scale;
        return this;
    }

    public ObjectFactorySpawnHandler LocalIdentity()
    {
        return LocalPosition(Vector3.zero).LocalRotation(Quaternion.identity);
    }

    public ObjectFactorySpawnHandler LookAtVector(Vector3 direction)
    {
        return Rotation(Quaternion.LookRotation(direction));
    }

    public ObjectFactorySpawnHandler CopyTransform(Transform source)
    {
        return Position(source.position).Rotation(source.rotation).LocalScale(source.lossyScale);
    }

    public ObjectFactorySpawnHandler Action<T>(Action<T> action)
    {
        T component = GetComponent<T>();
        if (component != null) action(component);
        return this;
    }

    public T GetComponent<T>()
    {
        return _instance != null ? _instance.GetComponent<T>() : default(T);
    }

    public bool GetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }
}
