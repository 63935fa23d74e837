/// <summary>A binary heap of fixed capacity; RemoveFirst takes out the greatest item (by CompareTo).</summary>
public class Heap<T> where T : class, IHeapItem<T>
{
    private readonly T[] _items;
    private int _count;

    public Heap(int capacity)
    {
        _items = new T[capacity];
    }

    public int Count
    {
        get { return _count; }
    }

    public void Add(T item)
    {
        item.HeapIndex = _count;
        _items[_count++] = item;
        SortUp(item);
    }

    public T RemoveFirst()
    {
        T first = _items[0];
        _count--;
        if (_count > 0)
        {
            _items[0] = _items[_count];
            _items[0].HeapIndex = 0;
            SortDown(_items[0]);
        }

        _items[_count] = null;
        return first;
    }

    // Call when the item has become greater.
    public void UpdateItem(T item)
    {
        SortUp(item);
    }

    public bool Contains(T item)
    {
        return item.HeapIndex >= 0 && item.HeapIndex < _count && _items[item.HeapIndex] == item;
    }

    public void Clear()
    {
        for (int i = 0; i < _count; i++)
        {
            _items[i] = null;
        }

        _count = 0;
    }

    private void SortUp(T item)
    {
        while (item.HeapIndex > 0)
        {
            T parent = _items[(item.HeapIndex - 1) / 2];
            if (item.CompareTo(parent) <= 0)
            {
                break;
            }

            Swap(item, parent);
        }
    }

    private void SortDown(T item)
    {
        while (true)
        {
            int left = item.HeapIndex * 2 + 1;
            int right = left + 1;
            if (left >= _count)
            {
                return;
            }

            int swapIndex = right < _count && _items[right].CompareTo(_items[left]) > 0 ? right : left;
            if (item.CompareTo(_items[swapIndex]) >= 0)
            {
                return;
            }

            Swap(item, _items[swapIndex]);
        }
    }

    private void Swap(T a, T b)
    {
        _items[a.HeapIndex] = b;
        _items[b.HeapIndex] = a;
        int index = a.HeapIndex;
        a.HeapIndex = b.HeapIndex;
        b.HeapIndex = index;
    }
}
