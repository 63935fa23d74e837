using System;
using UnityEngine;

/// <summary>Shows an int field as a mask of the values of an enum (see BitField).</summary>
public class BitFieldAttribute : PropertyAttribute
{
    public readonly Type enumType;

    public BitFieldAttribute()
    {
    }

    public BitFieldAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
