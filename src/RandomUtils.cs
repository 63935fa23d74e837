using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>Random choices over UnityEngine.Random (so seeding Random makes them repeatable).</summary>
public static class RandomUtils
{
    public static bool Chance(float probability)
    {
        return Random.value < probability;
    }

    public static bool CoinToss()
    {
        return Random.value < 0.5f;
    }

    public static T Choose<T>(IList<T> items)
    {
        return items[Random.Range(0, items.Count)];
    }

    public static T ChooseSet<T>(params T[] items)
    {
        return Choose(items);
    }

    // Index chosen with a probability proportional to its weight; -1 when no weight is positive.
    public static int ChooseIndex(IList<float> weights)
    {
        float total = 0f;
        for (int i = 0; i < weights.Count; i++)
        {
            total += Math.Max(0f, weights[i]);
        }

        if (total <= 0f)
        {
            return -1;
        }

        float pick = Random.value * total;
        int last = -1;
        for (int i = 0; i < weights.Count; i++)
        {
            if (weights[i] <= 0f)
            {
                continue;
            }

            if (pick < weights[i])
            {
                return i;
            }

            pick -= weights[i];
            last = i;
        }

        return last;
    }

    public static T ChooseEnumValue<T>() where T : struct, Enum
    {
        return Choose((T[])Enum.GetValues(typeof(T)));
    }

    // Enum value chosen with the weight at its index in probabilities.
    public static T ChooseEnumValue<T>(IList<float> probabilities) where T : struct, Enum
    {
        T[] values = (T[])Enum.GetValues(typeof(T));
        int index = ChooseIndex(probabilities);
        return index < 0 ? values[0] : values[index];
    }
}
