using UnityEngine;
using UnityEngine.Events;

/// <summary>The effect an air support flight delivers on its target (a strike, a supply drop).</summary>
public interface IAirSupportEffect
{
    void ShowEffect(Transform origin, Vector3 target, UnityAction onEffectComplete);
}
