/*
 * Plays an airstrike: waits about one second unless commands run instantly, then spawns an
 * explosion at the target and calls the optional completion callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class F16Effect : MonoBehaviour, IAirSupportEffect
{
    public void ShowEffect(Transform origin, Vector3 target, UnityEngine.Events.UnityAction onEffectComplete)
    {
        StartCoroutine(ShowEffectRoutine(origin, target, onEffectComplete));
    }

    private IEnumerator ShowEffectRoutine(Transform origin, Vector3 target, UnityEngine.Events.UnityAction onEffectComplete)
    {
        float timer = 1.0f;
        if(!CommandManager.Instance.InstantExecution)
        {
            // Yields one frame at a time for as long as Reduce keeps returning true for the timer.
            while (AirstrikeAction.Reduce(ref timer))
            {
                yield return null;
            }
        }

        ObjectFactory.Prefetch("F16AirstrikeExplosion").Spawn().Position(target);

        if (onEffectComplete != null)
            onEffectComplete();
    }
}
