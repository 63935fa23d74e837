using System.Collections.Generic;

/// <summary>
/// A priority list kept sorted by a comparer: Dequeue takes out the lowest item; enqueueing an item already held re-sorts it.
/// </summary>
public class SortedList<T>
{
    private readonly List<T> _items = new List<T>();
    private readonly IComparer<T> _comparer;

    public SortedList(IComparer<T> comparer)
    {
        _comparer = comparer;
    }

    public int Count { get { return _items.Count; } }

    public void Enqueue(T item)
    {
        _items.Remove(item);

        int low = 0;
        int high = _items.Count;
        while (low < high)
        {
            int middle = (low + high) / 2;
            if (_comparer.Compare(_items[middle], item) <= 0)
            {
                low = middle + 1;
            }
            else
            {
                high = middle;
            }
        }
        _items.Insert(low, item);
    }

    public T Dequeue()
    {
        T first = _items[0];
        _items.RemoveAt(0);
        return first;
    }

    public void Clear()
    {
        _items.Clear();
    }
}
