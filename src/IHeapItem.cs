using System;

/// <summary>An item of a Heap: compares with its peers (greater comes out first) and remembers its place in the heap.</summary>
public interface IHeapItem<T> : IComparable<T>
{
    int HeapIndex { get; set; }
}
