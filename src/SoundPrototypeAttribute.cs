using System;
using UnityEngine;

/// <summary>Shows a string field as a picker of sound prototype names, optionally one per value of an enum.</summary>
public class SoundPrototypeAttribute : PropertyAttribute
{
    public readonly Type enumType;

    public SoundPrototypeAttribute()
    {
    }

    public SoundPrototypeAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
