using UnityEngine;

/// <summary>Keeps a number field at or above zero in the inspector.</summary>
public class NotNegativeAttribute : PropertyAttribute
{
}
