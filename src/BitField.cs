using System;
using System.Collections.Generic;

/// <summary>Masks kept in an int field: bit n stands for the enum value n (see BitFieldAttribute).</summary>
public static class BitField
{
    public const int Everything = -1;
    public const int Nothing = 0;

    public static bool Contains(this int mask, Enum value)
    {
        return Contains(mask, Convert.ToInt32(value));
    }

    public static bool Contains(int mask, int index)
    {
        return (mask & (1 << index)) != 0;
    }

    public static int GetMask(params Enum[] values)
    {
        int mask = Nothing;
        for (int i = 0; i < values.Length; i++)
        {
            mask |= 1 << Convert.ToInt32(values[i]);
        }

        return mask;
    }

    // Fills flags with the values of T whose bits are set in the mask.
    public static void GetTrueFlags<T>(List<T> flags, int mask) where T : struct, Enum
    {
        flags.Clear();
        foreach (T value in (T[])Enum.GetValues(typeof(T)))
        {
            if (Contains(mask, Convert.ToInt32(value)))
            {
                flags.Add(value);
            }
        }
    }
}
