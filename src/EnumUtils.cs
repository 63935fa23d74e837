using System;

/// <summary>Helpers over enum types.</summary>
public static class EnumUtils
{
    public static int GetCount<T>() where T : struct, Enum
    {
        return Enum.GetValues(typeof(T)).Length;
    }
}
