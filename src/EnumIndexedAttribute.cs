using System;
using UnityEngine;

/// <summary>Labels the elements of an array or list field with the names of an enum's values.</summary>
public class EnumIndexedAttribute : PropertyAttribute
{
    public readonly Type enumType;

    public EnumIndexedAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
