using UnityEngine;

/// <summary>A component told when the transform of its own GameObject has changed.</summary>
public interface IOnTransformed
{
    void OnTransformed(Transform transform);
}
