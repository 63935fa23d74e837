using UnityEngine;

/// <summary>Shows a string field as a picker of ObjectFactory prototype names.</summary>
public class ObjectFactoryPrototypeAttribute : PropertyAttribute
{
}
