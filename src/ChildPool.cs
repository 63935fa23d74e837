using System.Collections.Generic;
using UnityEngine;

/// <summary>A pool of prefab instances kept as children of a parent; the first ones in use are active, the rest hidden for reuse.</summary>
public class ChildPool<T> where T : Component
{
    private readonly Transform _parent;
    private readonly GameObject _prefab;
    private readonly List<T> _elements = new List<T>();
    private int _count;

    public ChildPool(Transform parent, GameObject prefab, int initialCount)
    {
        _parent = parent;
        _prefab = prefab;
        for (int i = 0; i < initialCount; i++)
        {
            CreateElement().gameObject.SetActive(false);
        }
    }

    public T this[int index]
    {
        get { return _elements[index]; }
    }

    // Shows the next element (making one when all are in use) and returns it.
    public T Add()
    {
        if (_count == _elements.Count)
        {
            CreateElement();
        }

        T element = _elements[_count++];
        element.gameObject.SetActive(true);
        element.transform.SetAsLastSibling();
        return element;
    }

    public void SetElementCount(int count)
    {
        while (_count < count)
        {
            Add();
        }

        while (_count > count)
        {
            _elements[--_count].gameObject.SetActive(false);
        }
    }

    public void Clear()
    {
        SetElementCount(0);
    }

    private T CreateElement()
    {
        GameObject instance = Object.Instantiate(_prefab, _parent, false);
        T element = instance.GetComponent<T>();
        _elements.Add(element);
        return element;
    }
}
