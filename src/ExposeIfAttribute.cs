using UnityEngine;

/// <summary>Shows a field only when another field (or property) has the given value (true when none is given).</summary>
public class ExposeIfAttribute : PropertyAttribute
{
    public readonly string memberName;
    public readonly object value;

    public ExposeIfAttribute(string memberName) : this(memberName, true)
    {
    }

    public ExposeIfAttribute(string memberName, object value)
    {
        this.memberName = memberName;
        this.value = value;
    }
}
