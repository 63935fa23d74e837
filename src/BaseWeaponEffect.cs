using UnityEngine;

/// <summary>The visual of a weapon firing from an origin towards a target position.</summary>
public abstract class BaseWeaponEffect : MonoBehaviour
{
    public abstract Coroutine Fire(Transform origin, Vector3 localOffset, Vector3 targetPosition);
}
