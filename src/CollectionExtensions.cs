using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Random = UnityEngine.Random;

/// <summary>Helpers for lists and arrays (random order and picks over UnityEngine.Random).</summary>
public static class CollectionExtensions
{
    // Fisher-Yates shuffle in place.
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    public static T Choose<T>(this IList<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    // Removes and returns the last item.
    public static T Pop<T>(this List<T> list)
    {
        T item = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return item;
    }

    public static bool TryFind<T>(this IList<T> list, Predicate<T> match, out T result)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (match(list[i]))
            {
                result = list[i];
                return true;
            }
        }

        result = default(T);
        return false;
    }

    public static int FindCount<T>(this IList<T> list, Predicate<T> match)
    {
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (match(list[i]))
            {
                count++;
            }
        }

        return count;
    }

    // The item at index, counting round from the start past the end (and from the end below zero).
    public static T GetWrapped<T>(this IList<T> list, int index)
    {
        int count = list.Count;
        return list[(index % count + count) % count];
    }

    public static ReadOnlyCollection<T> AsReadOnly<T>(this T[] array)
    {
        return Array.AsReadOnly(array);
    }

    // Replaces the list's content with the collection's items.
    public static void CopyTo<T>(this IEnumerable<T> items, List<T> list)
    {
        list.Clear();
        list.AddRange(items);
    }
}
