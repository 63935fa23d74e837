using UnityEngine;

/// <summary>A component told when the transform of one of its children has changed.</summary>
public interface IOnChildTransformed
{
    void OnChildTransformed(Transform child);
}
