/*
 * Plays the visuals of an indirect attack as one coroutine. It turns the pivot toward the target
 * cell and pauses, then spawns the muzzle and base effects and triggers "Shoot". It waits half the
 * projectile flight time, moves the follow camera to the target, and waits the other half. It then
 * spawns the hit effect at the target and starts turning back toward world right without waiting
 * for the turn to finish.
 */
using System;
using System.Collections;
using Retro;
using UnityEngine;

public interface IIndirectCombatAnimator
{
    IEnumerator PlayIndirectAttackAnimation(IndirectCombatAction action, ITargetable target, bool success);
}

public class ArtilleryAnimator : MonoBehaviour,
    IIndirectCombatAnimator
{
    

    [SerializeField]
    private float _indirectCombatMuzzleScale = 1.0f;
    [SerializeField]
    private float _indirectCombatHitScale = 1.0f;
    [SerializeField]
    private Transform _pivot;
    [SerializeField]
    private TransformSocket _muzzleOrigin;
    [SerializeField]
    [ObjectFactoryPrototype]
    private string _indirectCombatMuzzleEffect;
    [SerializeField]
    [ObjectFactoryPrototype]
    private string _indirectCombatBaseEffect;
    [SerializeField]
    [ObjectFactoryPrototype]
    private string _indirectCombatHitEffect;
    [SerializeField]
    private float _projectileSpeed = 50;
    private Animator _animator;

    // Use this for initialization
    void Awake ()
    {
        // Includes inactive children; without an animator the "Shoot" trigger is simply skipped.
        _animator = GetComponentInChildren<Animator>(true);
        // Falls back to this object's own transform so turning and distance measurement always
        // have a pivot.
        if (_pivot == null)
            _pivot = transform;
    }

    private IEnumerator FaceDirectionRoutine (Vector3 targetDirection, float wait = 0.0f)
    {
        // Both rotations are flattened to the ground plane, so only yaw changes; the start uses
        // this object's forward, not the pivot's.
        var start = Quaternion.LookRotation(transform.forward.WithY(0));
        var end = Quaternion.LookRotation(targetDirection.normalized.WithY(0));
        // Turn duration is the angle divided by 720, i.e. 720 degrees per second: a 180 degree
        // turn takes 0.25 s, and an aligned target gives a zero-length tween.
        yield return RetroTween.Single(this, "Turn")
            .Wait(wait)
            .Tween(t => {
                _pivot.rotation = Quaternion.Slerp(start, end, t);
            }, Quaternion.Angle(start, end) / 720)
            .EaseQuadInOut()
            .Then()
            .Execute()
            .TheCoroutine;
    }

    public IEnumerator PlayIndirectAttackAnimation(IndirectCombatAction action, ITargetable target, bool success)
    {
        var targetPosition = target.GetCell().Position;
        yield return StartCoroutine(FaceDirectionRoutine(targetPosition - _pivot.position, 0));

        yield return new WaitForSeconds(0.5f);

        var muzzle = (GameObject)ObjectFactory.Prefetch(_indirectCombatMuzzleEffect)
            .Parent(_muzzleOrigin.GetTransform(transform))
            .LocalIdentity()
            .LocalScale(Vector3.one * _indirectCombatMuzzleScale)
            .Spawn();
        if (_animator != null)
            _animator.SetTrigger("Shoot");

        if (!String.IsNullOrEmpty(_indirectCombatBaseEffect))
        {
            ObjectFactory.Prefetch(_indirectCombatBaseEffect)
                .CopyTransform(transform)
                .Spawn()
                .GetComponent<ParticleSystem>();
        }

        // Flight time is distance over speed, split in two around the camera move: 100 units at
        // speed 50 gives 2 s, 1 s before and 1 s after.
        yield return new WaitForSeconds((_pivot.position - targetPosition).magnitude / _projectileSpeed / 2);
        yield return SingletonBehaviour<FollowCamera>.Instance.View(target.GetCell().Position, 0.5f);
        yield return new WaitForSeconds((_pivot.position - targetPosition).magnitude / _projectileSpeed / 2);
        // Detaches the muzzle effect before the return turn so it keeps its world placement
        // instead of following its parent.
        muzzle.transform.SetParent(null);
        ObjectFactory.Prefetch(_indirectCombatHitEffect)
            .Position(targetPosition)
            .LocalScale(Vector3.one * _indirectCombatHitScale)
            .Spawn()
            .GetComponent<ParticleSystem>();

        
        // Not yielded, so the coroutine ends and the caller resumes while the return turn is still
        // running.
        StartCoroutine(FaceDirectionRoutine(Vector3.right, 0));
    }
}
