using System.Collections.Generic;

/// <summary>A stack of fixed capacity that forgets its oldest items when full; index 0 is the newest.</summary>
public class RollingStack<T>
{
    private readonly T[] _items;
    private int _top;
    private int _count;

    public RollingStack(int capacity)
    {
        _items = new T[capacity];
    }

    public int Count
    {
        get { return _count; }
    }

    public T this[int index]
    {
        get { return _items[(_top - index + _items.Length) % _items.Length]; }
    }

    public void Push(T item)
    {
        _top = (_top + 1) % _items.Length;
        _items[_top] = item;
        if (_count < _items.Length)
        {
            _count++;
        }
    }

    // Puts the items, newest first, into the list from index on (replacing what was there).
    public void CopyTo(List<T> list, int index)
    {
        list.RemoveRange(index, list.Count - index);
        for (int i = 0; i < _count; i++)
        {
            list.Add(this[i]);
        }
    }
}
