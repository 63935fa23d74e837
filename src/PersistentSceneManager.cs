using System.Collections.Generic;
using UnityEngine;

/// <summary>Keeps one instance of each prefab alive across scene loads.</summary>
public static class PersistentSceneManager
{
    private static readonly Dictionary<Object, Object> _instancesByPrefab = new Dictionary<Object, Object>();

    // The live instance of the prefab, made (and kept through scene loads) when there is none.
    public static T LazyPrefabInstance<T>(T prefab) where T : Object
    {
        Object instance;
        if (_instancesByPrefab.TryGetValue(prefab, out instance) && instance != null)
        {
            return (T)instance;
        }

        T newInstance = Object.Instantiate(prefab);
        Object.DontDestroyOnLoad(RootObject(newInstance));
        _instancesByPrefab[prefab] = newInstance;
        return newInstance;
    }

    public static void DestroyPrefabInstance<T>(T instance) where T : Object
    {
        Object prefab = null;
        foreach (KeyValuePair<Object, Object> pair in _instancesByPrefab)
        {
            if (pair.Value == instance)
            {
                prefab = pair.Key;
                break;
            }
        }

        if (prefab != null)
        {
            _instancesByPrefab.Remove(prefab);
        }

        Object.Destroy(RootObject(instance));
    }

    private static Object RootObject(Object instance)
    {
        Component component = instance as Component;
        return component != null ? component.gameObject : instance;
    }
}
