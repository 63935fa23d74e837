using System;
using System.Collections.Generic;

/// <summary>Instances of TBase filed by their runtime type, to find all instances of a type (and its subtypes) quickly.</summary>
public class TypeInstanceCollection<TBase> where TBase : class
{
    private readonly Dictionary<Type, List<TBase>> _instancesByType = new Dictionary<Type, List<TBase>>();

    public void Add(TBase instance)
    {
        List<TBase> instances;
        if (!_instancesByType.TryGetValue(instance.GetType(), out instances))
        {
            instances = new List<TBase>();
            _instancesByType.Add(instance.GetType(), instances);
        }

        if (!instances.Contains(instance))
        {
            instances.Add(instance);
        }
    }

    public void Remove(TBase instance)
    {
        List<TBase> instances;
        if (_instancesByType.TryGetValue(instance.GetType(), out instances))
        {
            instances.Remove(instance);
        }
    }

    public T[] GetInstances<T>(bool includeSubtypes) where T : TBase
    {
        List<T> result = new List<T>();
        foreach (KeyValuePair<Type, List<TBase>> pair in _instancesByType)
        {
            if (Matches<T>(pair.Key, includeSubtypes))
            {
                foreach (TBase instance in pair.Value)
                {
                    result.Add((T)instance);
                }
            }
        }

        return result.ToArray();
    }

    public int GetCount<T>(bool includeSubtypes) where T : TBase
    {
        int count = 0;
        foreach (KeyValuePair<Type, List<TBase>> pair in _instancesByType)
        {
            if (Matches<T>(pair.Key, includeSubtypes))
            {
                count += pair.Value.Count;
            }
        }

        return count;
    }

    public T GetFirstInstance<T>(bool includeSubtypes) where T : TBase
    {
        foreach (KeyValuePair<Type, List<TBase>> pair in _instancesByType)
        {
            if (pair.Value.Count > 0 && Matches<T>(pair.Key, includeSubtypes))
            {
                return (T)pair.Value[0];
            }
        }

        return default(T);
    }

    private static bool Matches<T>(Type type, bool includeSubtypes)
    {
        return type == typeof(T) || (includeSubtypes && typeof(T).IsAssignableFrom(type));
    }
}
