/*
 * Shows a supply drop: spawns a crate at the origin and moves it to the target over _dropTime,
 * with separate curves for horizontal and vertical motion, while it spins at a random speed. The
 * callback fires on arrival; after a further 0.25 s the crate sinks 2 units over 1 s and is
 * recycled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Retro;

public class HerculesEffect : MonoBehaviour, IAirSupportEffect
{
    [SerializeField]
    private AnimationCurve _dropCurve, _dropCurvePlane;

    [SerializeField]
    private float           _dropTime = 1.0f;
    
    public void ShowEffect(Transform origin, Vector3 target, UnityEngine.Events.UnityAction onEffectComplete)
    {
        StartCoroutine(ShowEffectRoutine(origin, target, onEffectComplete));
    }

    private IEnumerator ShowEffectRoutine(Transform origin, Vector3 target, UnityEngine.Events.UnityAction onEffectComplete)
    {
        GameObject crate = ((GameObject) ObjectFactory.Prefetch("SupplyCrate").Spawn().Position(origin.position));
        
        Transform tm = crate.transform;

        Vector3 pos;
        Vector3 start = origin.position;

        // A random speed between -10 and 10 degrees per second lets the crate spin either way.
        float spinSpeed = Random.Range(-10.0f, 10.0f);

        yield return RetroTween.New(this, "drop").Tween((t) =>
        {
            // LerpUnclamped lets curve values outside 0..1 overshoot the path instead of being cut
            // off.
            pos = Vector3.LerpUnclamped(start, target, _dropCurvePlane.Evaluate(t));
            pos.y = Mathf.LerpUnclamped(start.y, target.y, _dropCurve.Evaluate(t));
            tm.position = pos;
            tm.Rotate(Vector3.up, Time.deltaTime * spinSpeed, Space.World);
        }, _dropTime).Then().Execute().TheCoroutine;

        // Called when the crate touches down, before it sinks and is recycled.
        if (onEffectComplete != null)
            onEffectComplete();

        yield return RetroTweenMove.MoveTo(RetroTween.New(this, "drop").Wait(0.25f), crate, target - Vector3.up * 2.0f, 1.0f).EaseCircInOut().Then().Execute().TheCoroutine;

        ObjectFactory.Recycle(crate);
    }
}
