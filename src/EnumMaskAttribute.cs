using UnityEngine;

/// <summary>Shows an enum field as a mask of its values (see EnumMask).</summary>
public class EnumMaskAttribute : PropertyAttribute
{
}
