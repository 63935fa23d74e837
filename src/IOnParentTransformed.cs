using UnityEngine;

/// <summary>A component told when the transform of one of its parents has changed.</summary>
public interface IOnParentTransformed
{
    void OnParentTransformed(Transform parent);
}
