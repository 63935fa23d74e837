using UnityEngine;

/// <summary>Shows an int field as a row of bit flags.</summary>
public class BitFlagsAttribute : PropertyAttribute
{
}
