using System;

/// <summary>Masks kept in a field of the enum's own type: bit n stands for the enum value n (see EnumMaskAttribute).</summary>
public static class EnumMask
{
    public const int Everything = -1;
    public const int Nothing = 0;

    public static bool Contains<T>(this T mask, T value) where T : struct, Enum
    {
        return Contains(mask, Convert.ToInt32(value));
    }

    public static bool Contains<T>(T mask, int index) where T : struct, Enum
    {
        return (Convert.ToInt32(mask) & (1 << index)) != 0;
    }

    public static T GetMask<T>(params T[] values) where T : struct, Enum
    {
        int mask = Nothing;
        for (int i = 0; i < values.Length; i++)
        {
            mask |= 1 << Convert.ToInt32(values[i]);
        }

        return (T)Enum.ToObject(typeof(T), mask);
    }

    public static void SetFlagTrue<T>(ref T mask, T value) where T : struct, Enum
    {
        mask = (T)Enum.ToObject(typeof(T), Convert.ToInt32(mask) | (1 << Convert.ToInt32(value)));
    }

    public static T[] GetTrueFlags<T>(T mask) where T : struct, Enum
    {
        return Array.FindAll((T[])Enum.GetValues(typeof(T)), value => Contains(mask, value));
    }
}
